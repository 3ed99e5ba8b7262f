/*
 * Builds the Telerik OpenAccess fluent mapping that maps the PersistentData classes to relational
 * tables, columns and link tables. The runtime calls PrepareMapping, which asks one Get method per
 * class for a fresh MappingConfiguration and returns them all as a single list.
 * SetContainerSettings names the resulting metadata container. Scalar properties map to columns
 * through their backing field names. Lists and dictionaries go into side tables keyed by the
 * owner's id, and references between classes become foreign-key columns or join tables.
 * DataContainer_p is the hub: it forms a parent/child tree and holds a reference that can point at
 * any of seven listed list types.
 */
using System;
using Telerik.OpenAccess;
using Telerik.OpenAccess.Metadata.Fluent;
using System.Collections.Generic;
using PersistentData;
namespace PersistentData
{
/// <summary>
/// OpenAccess uses this metadata source to learn how each persistent class is stored. Nothing is
/// mapped implicitly here: a class or member that no Get or Prepare method names is absent from the
/// model, and one marked AsTransient is left out on purpose. Every string passed to HasFieldName or
/// HasPrimitiveField must match a real field in the mapped class, so renaming such a field means
/// changing the string here as well.
/// </summary>
public class LocalConnectionFluentMetadataSource : Telerik.OpenAccess.Metadata.Fluent.FluentMetadataSource
    {
        #region Fluent mapping
        /// <summary>
        /// OpenAccess calls this override to obtain the whole model, and its return value is the
        /// only route by which a class enters the mapping. It adds 22 configurations, one per
        /// persistent class. A class whose Get method exists but is not called and added below is
        /// never mapped, even though the method compiles and still builds a configuration.
        /// </summary>
        protected override IList<MappingConfiguration> PrepareMapping()
        {
            // Collects the configurations in the order they are added. Each Get method call
            // returns a new object, so nothing is shared between entries.
            var configurations = new System.Collections.Generic.List<Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration>();
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.BoolList_p> boolList_pMapping = this.GetBoolList_pMappingConfiguration();
            configurations.Add(boolList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBarList_p> colorBarList_pMapping = this.GetColorBarList_pMappingConfiguration();
            configurations.Add(colorBarList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBookList_p> colorBookList_pMapping = this.GetColorBookList_pMappingConfiguration();
            configurations.Add(colorBookList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainerList_p> dataContainerList_pMapping = this.GetDataContainerList_pMappingConfiguration();
            configurations.Add(dataContainerList_pMapping);
            // DataContainer_p is the type the other list classes point at through join tables or
            // value columns. Its own mapping also restricts which list types its PersistentData
            // reference may hold, so adding a new holder type touches both that mapping and this
            // list.
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainer_p> dataContainer_pMapping = this.GetDataContainer_pMappingConfiguration();
            configurations.Add(dataContainer_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataDictionary_p> dataDictionary_pMapping = this.GetDataDictionary_pMappingConfiguration();
            configurations.Add(dataDictionary_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DoubleList_p> doubleList_pMapping = this.GetDoubleList_pMappingConfiguration();
            configurations.Add(doubleList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.GRAColTargets_p> gRAColTargets_pMapping = this.GetGRAColTargets_pMappingConfiguration();
            configurations.Add(gRAColTargets_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.InkList_p> inkList_pMapping = this.GetInkList_pMappingConfiguration();
            configurations.Add(inkList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.IntegerList_p> integerList_pMapping = this.GetIntegerList_pMappingConfiguration();
            configurations.Add(integerList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.JobList_p> jobList_pMapping = this.GetJobList_pMappingConfiguration();
            configurations.Add(jobList_pMapping);
            // PersistentDataHolder_p is mapped mostly by raw field name rather than by property
            // lambda. Its configuration therefore depends on private field names that the compiler
            // cannot check against this file.
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PersistentDataHolder_p> persistentDataHolder_pMapping = this.GetPersistentDataHolder_pMappingConfiguration();
            configurations.Add(persistentDataHolder_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PressList_p> pressList_pMapping = this.GetPressList_pMappingConfiguration();
            configurations.Add(pressList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementList_p> scanMeasurementList_pMapping = this.GetScanMeasurementList_pMappingConfiguration();
            configurations.Add(scanMeasurementList_pMapping);
            // ScanMeasurementZone_p, Targets_p and UnitBoundValues_p are assembled from separate
            // class, property and association steps. Their Get methods run those steps in order,
            // so callers here still receive one finished configuration.
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p> scanMeasurementZone_pMapping = this.GetScanMeasurementZone_pMappingConfiguration();
            configurations.Add(scanMeasurementZone_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurement_p> scanMeasurement_pMapping = this.GetScanMeasurement_pMappingConfiguration();
            configurations.Add(scanMeasurement_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScoringSettings_p> scoringSettings_pMapping = this.GetScoringSettings_pMappingConfiguration();
            configurations.Add(scoringSettings_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.StringList_p> stringList_pMapping = this.GetStringList_pMappingConfiguration();
            configurations.Add(stringList_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.TargetSets_p> targetSets_pMapping = this.GetTargetSets_pMappingConfiguration();
            configurations.Add(targetSets_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> targets_pMapping = this.GetTargets_pMappingConfiguration();
            configurations.Add(targets_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> unitBoundValues_pMapping = this.GetUnitBoundValues_pMappingConfiguration();
            configurations.Add(unitBoundValues_pMapping);
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitValues_p> unitValues_pMapping = this.GetUnitValues_pMappingConfiguration();
            configurations.Add(unitValues_pMapping);
            // Handing back the list completes the model. Any class configured after this point is
            // never seen by OpenAccess.
            return configurations;
        }

        /// <summary>
        /// OpenAccess calls this override on the container built from PrepareMapping's output. Only
        /// the container name is changed here, and every other container setting keeps its default.
        /// </summary>
        protected override void SetContainerSettings(Telerik.OpenAccess.Metadata.MetadataContainer container)
        {
            // The container name identifies this model. Code that refers to the model by name must
            // use exactly this string.
            container.Name = "LocalConnection";
        }

        /// <summary>
        /// Maps BoolList_p: a tree id column on its own table plus an ordered list of booleans
        /// stored one row per element in a side table.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.BoolList_p> GetBoolList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.BoolList_p> boolList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.BoolList_p>();
            // Each class mapping in this file uses this same chain, apart from the cache choice.
            // ReadWrite lets instances be inserted and updated. Changed optimistic concurrency
            // checks only the columns that were modified when updating. Flat inheritance keeps a
            // class and any subclasses in one table. CacheStrategy.Yes lets instances of this
            // class be held in the second-level cache, while most other classes here use No.
            boolList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("bool_list_p");
            // TreeID reads and writes field m_TreeID through column m__tree_i_d. Most classes here
            // that have a tree id use this column name, and PersistentDataHolder_p is the
            // exception.
            boolList_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            // Each list element becomes a row in bool_list_p_m_list. The row holds the owner's id
            // in bool_list_p_id, the value in val and its position in seq, and the seq column is
            // what restores the element order on load. For example, a list of three booleans
            // yields three rows that share one bool_list_p_id and differ in seq.
            boolList_pMapping.HasProperty<bool>(x => x.List).HasFieldName("m_list").WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Boolean).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("bool_list_p_id").WithTable("bool_list_p_m_list");
            return boolList_pMapping;
        }

        /// <summary>
        /// Maps ColorBarList_p: two selection values stored as columns, plus a keyed collection of
        /// DataContainer_p references kept in a join table.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBarList_p> GetColorBarList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBarList_p> colorBarList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBarList_p>();
            colorBarList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("color_bar_list_p");
            // The column name is shortened to m_lst_selected_colorbar_bottom while the matching
            // top column is spelled out in full, so queries written against the schema need each
            // name exactly as given.
            colorBarList_pMapping.HasProperty(x => x.LastSelectedColorbarBottom).HasFieldName("m_lastSelectedColorbarBottom").ToColumn("m_lst_selected_colorbar_bottom");
            colorBarList_pMapping.HasProperty(x => x.LastSelectedColorbarTop).HasFieldName("m_lastSelectedColorbarTop").ToColumn("m_last_selected_colorbar_top");
            // HasAssociation<int, DataContainer_p> maps a collection of DataContainer_p keyed by
            // int into the join table color_bar_list_p_m_colorbars. The lambda returns an empty
            // dictionary, so no join-table column names are supplied here and OpenAccess chooses
            // them.
            colorBarList_pMapping.HasAssociation<int, PersistentData.DataContainer_p>(x => x.ColorBars).HasFieldName("m_colorbars").MapJoinTable("color_bar_list_p_m_colorbars", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
            return colorBarList_pMapping;
        }

        /// <summary>
        /// Maps ColorBookList_p. It has no scalar columns of its own, only an int-keyed collection
        /// of DataContainer_p references held in a join table.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBookList_p> GetColorBookList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBookList_p> colorBookList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ColorBookList_p>();
            colorBookList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("color_book_list_p");
            // The join table name is abbreviated to clr_book_list_p_m__color_books, unlike the
            // class table name. Renaming either side of the mapping must keep these strings in
            // step with the database.
            colorBookList_pMapping.HasAssociation<int, PersistentData.DataContainer_p>(x => x.ColorBooks).HasFieldName("m_ColorBooks").MapJoinTable("clr_book_list_p_m__color_books", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
            return colorBookList_pMapping;
        }

        /// <summary>
        /// Maps DataContainerList_p, whose only persisted member is an ordered list of
        /// DataContainer_p references.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainerList_p> GetDataContainerList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainerList_p> dataContainerList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainerList_p>();
            dataContainerList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("data_container_list_p");
            // The list is stored like the primitive lists, but the val-style column now holds a
            // reference. Each row's data_container_p_id holds the referenced container's Int32 id,
            // seq keeps the element's position, and data_container_list_p_id points back at the
            // owning list object.
            dataContainerList_pMapping.HasProperty<PersistentData.DataContainer_p>(x => x.DataContainers).HasFieldName("m_DataContainers").WithValueColumn("data_container_p_id").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("data_container_list_p_id").WithTable("dt_cntnr_lst_p_dta_container_p");
            return dataContainerList_pMapping;
        }

        /// <summary>
        /// Maps DataContainer_p, the node type of a tree. Each node has a name, an optional parent
        /// and a children collection, and it carries one reference to a list object whose concrete
        /// type is recorded alongside the id.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainer_p> GetDataContainer_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainer_p> dataContainer_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataContainer_p>();
            dataContainer_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("data_container_p");
            dataContainer_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            // Name is stored as nvarchar of length 255, so a longer name does not fit the column.
            dataContainer_pMapping.HasProperty(x => x.Name).HasFieldName("m_name").HasColumnType("nvarchar").HasLength(255).ToColumn("m_name");
            // PersistentValue is excluded from persistence. Its value is neither written nor
            // restored, so after a load it holds only whatever the class itself sets.
            dataContainer_pMapping.HasProperty(x => x.PersistentValue).AsTransient();
            // Parent owns the foreign-key column m_parent_data_container_p_id. WithOpposite ties
            // it to Children, so both ends describe one relationship rather than two.
            dataContainer_pMapping.HasAssociation<PersistentData.DataContainer_p>(x => x.Parent).HasFieldName("m_parent").ToColumn("m_parent_data_container_p_id").WithOpposite(x => x.Children);
            // Children names no column of its own. The collection is the inverse of Parent and is
            // loaded from the m_parent_data_container_p_id values of the other rows. Removing
            // either WithOpposite would split this into two unrelated relationships.
            dataContainer_pMapping.HasAssociation<PersistentData.DataContainer_p>(x => x.Children).HasFieldName("m_children").WithOpposite(x => x.Parent);
            // PersistentData is typed as the interface IPersistable_p, so OpenAccess needs the
            // list of concrete types it may hold. Seven types are allowed. m_persistent_data_class
            // records which type is stored and m_persistent_data_id holds that object's id.
            // Assigning an IPersistable_p implementation not listed here cannot be persisted
            // through this reference, so new holder types must be added with another
            // WithAvailable.
            dataContainer_pMapping.HasAssociation<PersistentData.IPersistable_p>(x => x.PersistentData).HasFieldName("m_persistentData").WithAvailable(typeof(PersistentData.ColorBarList_p)).WithAvailable(typeof(PersistentData.ColorBookList_p)).WithAvailable(typeof(PersistentData.DataContainerList_p)).WithAvailable(typeof(PersistentData.InkList_p)).WithAvailable(typeof(PersistentData.JobList_p)).WithAvailable(typeof(PersistentData.PressList_p)).WithAvailable(typeof(PersistentData.Targets_p)).WithDiscriminatingColumn("m_persistent_data_class").ToColumn("m_persistent_data_id");
            return dataContainer_pMapping;
        }

        /// <summary>
        /// Maps DataDictionary_p, whose only persisted member is a dictionary from int keys to
        /// string values.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataDictionary_p> GetDataDictionary_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataDictionary_p> dataDictionary_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DataDictionary_p>();
            dataDictionary_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("data_dictionary_p");
            // Each entry becomes a row in data_dictionary_p_m_dictionary. The row holds the key in
            // mapkey, the string in val and the owner in data_dictionary_p_id. Because this is a
            // map, rows carry no seq column and entry order is not recorded.
            dataDictionary_pMapping.HasProperty<int, string>(x => x.Dictionary).HasFieldName("m_dictionary").WithKeyColumn("mapkey").WithKeyOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.StringVariableLength).WithForeignKey("data_dictionary_p_id").WithTable("data_dictionary_p_m_dictionary");
            return dataDictionary_pMapping;
        }

        /// <summary>
        /// Maps DoubleList_p in the same shape as BoolList_p: a tree id column and an ordered list
        /// of doubles, one row per element, in double_list_p_m_list.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DoubleList_p> GetDoubleList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DoubleList_p> doubleList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.DoubleList_p>();
            doubleList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("double_list_p");
            doubleList_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            // Here val has OpenAccessType.Double. The seq and double_list_p_id columns play the
            // same roles as in the other list tables.
            doubleList_pMapping.HasProperty<double>(x => x.List).HasFieldName("m_list").WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Double).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("double_list_p_id").WithTable("double_list_p_m_list");
            return doubleList_pMapping;
        }

        /// <summary>
        /// Maps GRAColTargets_p: one scalar column plus three string-to-double dictionaries, each
        /// in its own side table.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.GRAColTargets_p> GetGRAColTargets_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.GRAColTargets_p> gRAColTargets_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.GRAColTargets_p>();
            gRAColTargets_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("g_r_a_col_targets_p");
            // Property AutoCalcTargets is bound to field m_autoPaperWhite_ab and stored in column
            // m_auto_paper_white_ab. The mapping follows these strings, not the property name, so
            // a change to that field's name must be made here too.
            gRAColTargets_pMapping.HasProperty(x => x.AutoCalcTargets).HasFieldName("m_autoPaperWhite_ab").ToColumn("m_auto_paper_white_ab");
            // HCValues, HRValues and SCValues all use the same foreign-key column name
            // g_r_a_col_targets_p_id, but each goes to its own table. A row's table, not a column,
            // says which dictionary an entry belongs to.
            gRAColTargets_pMapping.HasProperty<string, double>(x => x.HCValues).HasFieldName("m_HCValues").WithKeyColumn("mapkey").WithKeyOpenAccessType(Telerik.OpenAccess.OpenAccessType.StringVariableLength).WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Double).WithForeignKey("g_r_a_col_targets_p_id").WithTable("g_r__cl_trgets_p_m__h_c_values");
            gRAColTargets_pMapping.HasProperty<string, double>(x => x.HRValues).HasFieldName("m_HRValues").WithKeyColumn("mapkey").WithKeyOpenAccessType(Telerik.OpenAccess.OpenAccessType.StringVariableLength).WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Double).WithForeignKey("g_r_a_col_targets_p_id").WithTable("g_r__cl_trgets_p_m__h_r_values");
            gRAColTargets_pMapping.HasProperty<string, double>(x => x.SCValues).HasFieldName("m_SCValues").WithKeyColumn("mapkey").WithKeyOpenAccessType(Telerik.OpenAccess.OpenAccessType.StringVariableLength).WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Double).WithForeignKey("g_r_a_col_targets_p_id").WithTable("g_r__cl_trgets_p_m__s_c_values");
            return gRAColTargets_pMapping;
        }

        /// <summary>
        /// Maps InkList_p, which persists only an int-keyed collection of DataContainer_p
        /// references held in the join table ink_list_p_m__inks.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.InkList_p> GetInkList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.InkList_p> inkList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.InkList_p>();
            inkList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("ink_list_p");
            inkList_pMapping.HasAssociation<int, PersistentData.DataContainer_p>(x => x.Inks).HasFieldName("m_Inks").MapJoinTable("ink_list_p_m__inks", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
            return inkList_pMapping;
        }

        /// <summary>
        /// Maps IntegerList_p: a tree id column and an ordered Int32 list stored one row per
        /// element in integer_list_p_m_list, with seq giving each element's position.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.IntegerList_p> GetIntegerList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.IntegerList_p> integerList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.IntegerList_p>();
            integerList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("integer_list_p");
            integerList_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            integerList_pMapping.HasProperty<int>(x => x.List).HasFieldName("m_list").WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("integer_list_p_id").WithTable("integer_list_p_m_list");
            return integerList_pMapping;
        }

        /// <summary>
        /// Maps JobList_p, which persists only an int-keyed collection of DataContainer_p
        /// references held in the join table job_list_p_m_jobs.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.JobList_p> GetJobList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.JobList_p> jobList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.JobList_p>();
            jobList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("job_list_p");
            jobList_pMapping.HasAssociation<int, PersistentData.DataContainer_p>(x => x.Jobs).HasFieldName("m_jobs").MapJoinTable("job_list_p_m_jobs", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
            return jobList_pMapping;
        }

        /// <summary>
        /// Maps PersistentDataHolder_p. Scalars of several types and five list or dictionary fields
        /// are bound by field name through HasPrimitiveField, and two properties are bound through
        /// lambdas.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PersistentDataHolder_p> GetPersistentDataHolder_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PersistentDataHolder_p> persistentDataHolder_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PersistentDataHolder_p>();
            persistentDataHolder_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("persistent_data_holder_p");
            // HasPrimitiveField takes the field name as a string with no compile-time check, so a
            // misspelled or renamed field surfaces only when OpenAccess builds the model. The five
            // scalar fields each get their own column.
            persistentDataHolder_pMapping.HasPrimitiveField("m_bool").ToColumn("m_bool");
            persistentDataHolder_pMapping.HasPrimitiveField("m_dateTime").ToColumn("m_date_time");
            persistentDataHolder_pMapping.HasPrimitiveField("m_double").ToColumn("m_double");
            persistentDataHolder_pMapping.HasPrimitiveField("m_int").ToColumn("m_int");
            // m_string is given column type nvarchar with no length set here, unlike the
            // 255-length name columns elsewhere in this file.
            persistentDataHolder_pMapping.HasPrimitiveField("m_string").HasColumnType("nvarchar").ToColumn("m_string");
            // These five fields are stored in columns named after the list tables' id columns,
            // such as bool_list_p_id and data_dictionary_p_id. Each holder row therefore refers to
            // at most one list object of each kind.
            persistentDataHolder_pMapping.HasPrimitiveField("m_boolList").ToColumn("bool_list_p_id");
            persistentDataHolder_pMapping.HasPrimitiveField("m_dataDict").ToColumn("data_dictionary_p_id");
            persistentDataHolder_pMapping.HasPrimitiveField("m_doubleList").ToColumn("double_list_p_id");
            persistentDataHolder_pMapping.HasPrimitiveField("m_intList").ToColumn("integer_list_p_id");
            persistentDataHolder_pMapping.HasPrimitiveField("m_stringList").ToColumn("string_list_p_id");
            // This class uses field m_treeID and column m_tree_i_d, with a single underscore. The
            // other classes use m_TreeID and m__tree_i_d, so schema queries across classes cannot
            // assume one column name.
            persistentDataHolder_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_treeID").ToColumn("m_tree_i_d");
            // DataIsCommonType reads and writes the field m_what, stored in a column of the same
            // name.
            persistentDataHolder_pMapping.HasProperty(x => x.DataIsCommonType).HasFieldName("m_what").ToColumn("m_what");
            return persistentDataHolder_pMapping;
        }

        /// <summary>
        /// Maps PressList_p, which persists only an int-keyed collection of DataContainer_p
        /// references held in press_list_p_m_presses.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PressList_p> GetPressList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PressList_p> pressList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.PressList_p>();
            pressList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("press_list_p");
            // The association alone is marked ReadOnly while the class stays ReadWrite. The join
            // table is read when loading, but changes made to the Presses collection are not
            // written back by OpenAccess.
            pressList_pMapping.HasAssociation<int, PersistentData.DataContainer_p>(x => x.Presses).HasFieldName("m_presses").WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadOnly).MapJoinTable("press_list_p_m_presses", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
            return pressList_pMapping;
        }

        /// <summary>
        /// Maps ScanMeasurementList_p: a tree id column and an ordered list of ScanMeasurement_p
        /// references, one row per element.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementList_p> GetScanMeasurementList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementList_p> scanMeasurementList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementList_p>();
            scanMeasurementList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("scan_measurement_list_p");
            scanMeasurementList_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            // Each row stores the referenced measurement's Int32 id in scan_measurement_p_id, its
            // position in seq and the owning list in scan_measurement_list_p_id. Both classes are
            // cache-enabled, so a loaded list and its measurements can be served from the
            // second-level cache.
            scanMeasurementList_pMapping.HasProperty<PersistentData.ScanMeasurement_p>(x => x.ScanMeasurements).HasFieldName("m_scanMeasurements").WithValueColumn("scan_measurement_p_id").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("scan_measurement_list_p_id").WithTable("scn_msrmnt_lst_p_scn_msrment_p");
            return scanMeasurementList_pMapping;
        }

        /// <summary>
        /// Builds the ScanMeasurementZone_p mapping in two steps. The class-level configuration
        /// must exist before properties can be added to it, so
        /// GetScanMeasurementZone_pClassConfiguration runs first and its result is passed on.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p> GetScanMeasurementZone_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p> scanMeasurementZone_pMapping = this.GetScanMeasurementZone_pClassConfiguration();
            PrepareScanMeasurementZone_pPropertyConfigurations(scanMeasurementZone_pMapping);
            return scanMeasurementZone_pMapping;
        }
        
        /// <summary>
        /// Creates the configuration and sets only the table and class options, with caching on. It
        /// maps no members, so on its own it yields a class with no persisted fields.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p> GetScanMeasurementZone_pClassConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p> scanMeasurementZone_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p>();
            scanMeasurementZone_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("scan_measurement_zone_p");
            return scanMeasurementZone_pMapping;
        }
        
        /// <summary>
        /// Adds every persisted member of ScanMeasurementZone_p to an existing configuration.
        /// Calling it twice on the same configuration would declare each property twice.
        /// </summary>
        public void PrepareScanMeasurementZone_pPropertyConfigurations(Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurementZone_p> configuration)
        {
            configuration.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            // The wavelength settings, density filter wavelength and report flag are plain
            // columns, each bound to the m_-prefixed field named alongside it.
            configuration.HasProperty(x => x.WaveLengthStep).HasFieldName("m_WaveLengthStep").ToColumn("m__wave_length_step");
            configuration.HasProperty(x => x.DensityFilterWaveLength).HasFieldName("m_densityFilterWaveLength").ToColumn("m_density_filter_wave_length");
            configuration.HasProperty(x => x.EndWaveLength).HasFieldName("m_endWaveLength").ToColumn("m_end_wave_length");
            configuration.HasProperty(x => x.ReportFlag).HasFieldName("m_reportFlag").ToColumn("m_report_flag");
            configuration.HasProperty(x => x.StartWaveLength).HasFieldName("m_startWaveLength").ToColumn("m_start_wave_length");
            // XValues, YValues and ZValues are stored as columns whose names end in
            // double_list_p_id. That suggests id references to DoubleList_p rows, but they are
            // mapped with HasProperty rather than HasAssociation.
            configuration.HasProperty(x => x.XValues).HasFieldName("m_XValues").ToColumn("m__x_values_double_list_p_id");
            configuration.HasProperty(x => x.YValues).HasFieldName("m_YValues").ToColumn("m__y_values_double_list_p_id");
            configuration.HasProperty(x => x.ZValues).HasFieldName("m_ZValues").ToColumn("m__z_values_double_list_p_id");
            // Long column names are abbreviated, for example m_clr_gd_bst_d_duble_list_p_id. These
            // exact strings are the database names and must not be re-derived from the property
            // names.
            configuration.HasProperty(x => x.ColorGuideBestDeltaEs).HasFieldName("m_colorGuideBestDeltaEs").ToColumn("m_clr_gd_bst_d_duble_list_p_id");
            configuration.HasProperty(x => x.ColorGuideDensities).HasFieldName("m_colorGuideDensities").ToColumn("m_clr_gd_dnsts_duble_list_p_id");
            configuration.HasProperty(x => x.DensityValues).HasFieldName("m_densityValues").ToColumn("m_dnsty_vlues_double_list_p_id");
            // InterpolationFlags, SpecialFields and StripNumbers use the bare names
            // bool_list_p_id, string_list_p_id and integer_list_p_id. Each zone row therefore
            // holds at most one of each of those list kinds.
            configuration.HasProperty(x => x.InterpolationFlags).HasFieldName("m_interpolationFlags").ToColumn("bool_list_p_id");
            configuration.HasProperty(x => x.SpecialFields).HasFieldName("m_specialFields").ToColumn("string_list_p_id");
            configuration.HasProperty(x => x.SpectralValues).HasFieldName("m_spectralValues").ToColumn("m_spctrl_vles_double_list_p_id");
            configuration.HasProperty(x => x.StripNumbers).HasFieldName("m_stripNrs").ToColumn("integer_list_p_id");
            // NumberOfInks is excluded from persistence, so it is not restored from the database
            // on load.
            configuration.HasProperty(x => x.NumberOfInks).AsTransient();
        }

        /// <summary>
        /// Maps ScanMeasurement_p: a tree id, a measuring time and an ordered list of zone
        /// references. Its column settings are spelled out more fully than elsewhere in this file.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurement_p> GetScanMeasurement_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurement_p> scanMeasurement_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScanMeasurement_p>();
            scanMeasurement_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("scan_measurement_p");
            // TreeID is declared a non-nullable int column with precision and scale 0 and the
            // converter OpenAccessRuntime.Data.IntConverter. The converter is named by string, so
            // it is resolved when the model is built rather than at compile time.
            scanMeasurement_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).ToColumn("m__tree_i_d").IsNotNullable().HasColumnType("int").HasPrecision(0).HasScale(0).WithConverter("OpenAccessRuntime.Data.IntConverter");
            // MeasuringTime is a non-nullable datetime column whose values pass through the
            // converter named OpenAccessRuntime.Data.MssqlMinDateConverter on the way to and from
            // the database.
            scanMeasurement_pMapping.HasProperty(x => x.MeasuringTime).HasFieldName("m_measuringTime").WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).ToColumn("m_measuring_time").IsNotNullable().HasColumnType("datetime").WithConverter("OpenAccessRuntime.Data.MssqlMinDateConverter");
            // FirstPatchPosition is not persisted, so it is absent after a load unless the class
            // computes it.
            scanMeasurement_pMapping.HasProperty(x => x.FirstPatchPosition).AsTransient();
            // Zones are kept in order: each row of scn_msrmnt_p_scn_msrmnt_zone_p holds a zone id,
            // its seq position and the owning measurement's id in scan_measurement_p_id.
            scanMeasurement_pMapping.HasProperty<PersistentData.ScanMeasurementZone_p>(x => x.ZonalMeasurementValues).HasFieldName("m_zonalMeasurementValues").WithValueColumn("scan_measurement_zone_p_id").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("scan_measurement_p_id").WithTable("scn_msrmnt_p_scn_msrmnt_zone_p");
            return scanMeasurement_pMapping;
        }

        /// <summary>
        /// Maps ScoringSettings_p, whose only persisted member is a string-to-double dictionary
        /// stored one row per entry in scoring_settings_p_m__values, with no ordering column.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScoringSettings_p> GetScoringSettings_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScoringSettings_p> scoringSettings_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.ScoringSettings_p>();
            scoringSettings_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("scoring_settings_p");
            scoringSettings_pMapping.HasProperty<string, double>(x => x.Values).HasFieldName("m_Values").WithKeyColumn("mapkey").WithKeyOpenAccessType(Telerik.OpenAccess.OpenAccessType.StringVariableLength).WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Double).WithForeignKey("scoring_settings_p_id").WithTable("scoring_settings_p_m__values");
            return scoringSettings_pMapping;
        }

        /// <summary>
        /// Maps StringList_p: a tree id column and an ordered list of variable-length strings in
        /// string_list_p_m_list, where seq keeps each element's position.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.StringList_p> GetStringList_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.StringList_p> stringList_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.StringList_p>();
            stringList_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.Yes).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("string_list_p");
            stringList_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            stringList_pMapping.HasProperty(x => x.List).HasFieldName("m_list").WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.StringVariableLength).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("string_list_p_id").WithTable("string_list_p_m_list");
            return stringList_pMapping;
        }

        /// <summary>
        /// Maps TargetSets_p, whose only persisted member is an int-keyed collection of Targets_p
        /// held in the join table target_sets_p_m_target_sets. The lambda supplies no column names.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.TargetSets_p> GetTargetSets_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.TargetSets_p> targetSets_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.TargetSets_p>();
            targetSets_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("target_sets_p");
            targetSets_pMapping.HasAssociation<int, PersistentData.Targets_p>(x => x.TargetSets).HasFieldName("m_targetSets").MapJoinTable("target_sets_p_m_target_sets", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
            return targetSets_pMapping;
        }

        /// <summary>
        /// Builds the Targets_p mapping in three steps: class options first, then properties, then
        /// associations. Each later step adds to the configuration returned by the first.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> GetTargets_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> targets_pMapping = this.GetTargets_pClassConfiguration();
            PrepareTargets_pPropertyConfigurations(targets_pMapping);
            PrepareTargets_pAssociationConfigurations(targets_pMapping);
            return targets_pMapping;
        }
        
        /// <summary>
        /// Creates the Targets_p configuration with table and class options only, leaving members
        /// to the two Prepare methods.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> GetTargets_pClassConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> targets_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p>();
            targets_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("targets_p");
            return targets_pMapping;
        }
        
        /// <summary>
        /// Adds the scalar and collection properties of Targets_p. The GUID, identifier, name and
        /// workstation id columns are nvarchar of length 255.
        /// </summary>
        public void PrepareTargets_pPropertyConfigurations(Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> configuration)
        {
            configuration.HasProperty(x => x.TargetSetCreated).HasFieldName("m_targetSetCreated").ToColumn("m_target_set_created");
            configuration.HasProperty(x => x.TargetSetGuid).HasFieldName("m_targetSetGUID").HasColumnType("nvarchar").HasLength(255).ToColumn("m_target_set_g_u_i_d");
            configuration.HasProperty(x => x.TargetSetID).HasFieldName("m_targetSetID").ToColumn("m_target_set_i_d");
            configuration.HasProperty(x => x.TargetSetIdentifier).HasFieldName("m_targetSetIdentifier").HasColumnType("nvarchar").HasLength(255).ToColumn("m_target_set_identifier");
            configuration.HasProperty(x => x.TargetSetModified).HasFieldName("m_targetSetModified").ToColumn("m_target_set_modified");
            configuration.HasProperty(x => x.TargetSetName).HasFieldName("m_targetSetName").HasColumnType("nvarchar").HasLength(255).ToColumn("m_target_set_name");
            configuration.HasProperty(x => x.TargetSetWorkstationID).HasFieldName("m_targetSetWorkstationID").HasColumnType("nvarchar").HasLength(255).ToColumn("m_target_set_workstation_i_d");
            // MidToneSpreads and TargetInkIDs are declared with an int key but mapped like lists.
            // The int position goes into a sequence column named mapkey rather than seq, with
            // targets_p_id as the owner column, so rows are keyed by that integer.
            configuration.HasProperty<int, double>(x => x.MidToneSpreads).HasFieldName("m_midToneSpreads").WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Double).WithSequenceColumn("mapkey").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("targets_p_id").WithTable("targets_p_m_mid_tone_spreads");
            configuration.HasProperty<int, int>(x => x.TargetInkIDs).HasFieldName("m_targetInkIDs").WithValueColumn("val").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("mapkey").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("targets_p_id").WithTable("targets_p_m_target_ink_i_ds");
            // TargetSetShortName is not stored, so it has no column in targets_p.
            configuration.HasProperty(x => x.TargetSetShortName).AsTransient();
        }

        /// <summary>
        /// Adds the Targets association as a separate step. It is called after the property step in
        /// GetTargets_pMappingConfiguration.
        /// </summary>
        public void PrepareTargets_pAssociationConfigurations(Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.Targets_p> configuration)
        {
            // The int-keyed DataContainer_p collection is ReadOnly. OpenAccess loads it from
            // targets_p_m_targets but does not write changes to the collection back.
            configuration.HasAssociation<int, PersistentData.DataContainer_p>(x => x.Targets).HasFieldName("m_targets").WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadOnly).MapJoinTable("targets_p_m_targets", (x, y, z) => new System.Collections.Generic.Dictionary<string, object>());
        }
        
        /// <summary>
        /// Builds UnitBoundValues_p from a class step, a property step and an association step, in
        /// that order, all on the one configuration object.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> GetUnitBoundValues_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> unitBoundValues_pMapping = this.GetUnitBoundValues_pClassConfiguration();
            PrepareUnitBoundValues_pPropertyConfigurations(unitBoundValues_pMapping);
            PrepareUnitBoundValues_pAssociationConfigurations(unitBoundValues_pMapping);
            return unitBoundValues_pMapping;
        }
        
        /// <summary>
        /// Creates the UnitBoundValues_p configuration with table and class options only. Caching
        /// is off for this class.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> GetUnitBoundValues_pClassConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> unitBoundValues_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p>();
            unitBoundValues_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("unit_bound_values_p");
            return unitBoundValues_pMapping;
        }
        
        /// <summary>
        /// Maps the scalar members of UnitBoundValues_p, covering the dot gain values and
        /// tolerances, ids, tolerances, ink identity and the target density and L, a, b values.
        /// Each is bound to its m_-prefixed field and column.
        /// </summary>
        public void PrepareUnitBoundValues_pPropertyConfigurations(Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> configuration)
        {
            configuration.HasProperty(x => x.DotGainDeep).HasFieldName("m_DotGainDeep").ToColumn("m__dot_gain_deep");
            configuration.HasProperty(x => x.DotGainLight).HasFieldName("m_DotGainLight").ToColumn("m__dot_gain_light");
            configuration.HasProperty(x => x.DotGainMid).HasFieldName("m_DotGainMid").ToColumn("m__dot_gain_mid");
            configuration.HasProperty(x => x.DotGainToleranceDeep).HasFieldName("m_DotGainToleranceDeep").ToColumn("m__dot_gain_tolerance_deep");
            configuration.HasProperty(x => x.DotGainToleranceLight).HasFieldName("m_DotGainToleranceLight").ToColumn("m__dot_gain_tolerance_light");
            configuration.HasProperty(x => x.DotGainToleranceMid).HasFieldName("m_DotGainToleranceMid").ToColumn("m__dot_gain_tolerance_mid");
            configuration.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            configuration.HasProperty(x => x.AssignedTargetSetID).HasFieldName("m_assignedTargetSetID").ToColumn("m_assigned_target_set_i_d");
            configuration.HasProperty(x => x.ColorbarStripNumber).HasFieldName("m_colorbarStripNumber").ToColumn("m_colorbar_strip_number");
            configuration.HasProperty(x => x.DeltaETolerance).HasFieldName("m_deltaETolerance").ToColumn("m_delta_e_tolerance");
            configuration.HasProperty(x => x.DensityTolerance).HasFieldName("m_densityTolerance").ToColumn("m_density_tolerance");
            configuration.HasProperty(x => x.ISOTargetSetID).HasFieldName("m_iSOTargetSetID").ToColumn("m_i_s_o_target_set_i_d");
            configuration.HasProperty(x => x.InkID).HasFieldName("m_inkID").ToColumn("m_ink_i_d");
            // InkName is nvarchar of length 255. The other members here take OpenAccess's default
            // column types for their field types.
            configuration.HasProperty(x => x.InkName).HasFieldName("m_inkName").HasColumnType("nvarchar").HasLength(255).ToColumn("m_ink_name");
            configuration.HasProperty(x => x.TargetDensity).HasFieldName("m_targetDensity").ToColumn("m_target_density");
            configuration.HasProperty(x => x.TargetL).HasFieldName("m_targetL").ToColumn("m_target_l");
            configuration.HasProperty(x => x.Targeta).HasFieldName("m_targeta").ToColumn("m_targeta");
            configuration.HasProperty(x => x.Targetb).HasFieldName("m_targetb").ToColumn("m_targetb");
        }

        /// <summary>
        /// Maps single-valued references from UnitBoundValues_p. Each one becomes a foreign-key
        /// column on unit_bound_values_p pointing at one DoubleList_p or DataContainer_p row.
        /// </summary>
        public void PrepareUnitBoundValues_pAssociationConfigurations(Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitBoundValues_p> configuration)
        {
            // Four DoubleList_p references are stored by id in separately named columns, so one
            // unit row can point at four different lists, or at the same list more than once.
            configuration.HasAssociation<PersistentData.DoubleList_p>(x => x.LValueTargets).HasFieldName("m_LValueTargets").ToColumn("m__l_vl_trgts_double_list_p_id");
            configuration.HasAssociation<PersistentData.DoubleList_p>(x => x.aValueTargets).HasFieldName("m_aValueTargets").ToColumn("m__vl_targets_double_list_p_id");
            // AdditionalDataContainer uses the column data_container_p_id, which is the same name
            // DataContainer_p's own link tables use for their reference columns.
            configuration.HasAssociation<PersistentData.DataContainer_p>(x => x.AdditionalDataContainer).HasFieldName("m_additionalDataContainer").ToColumn("data_container_p_id");
            configuration.HasAssociation<PersistentData.DoubleList_p>(x => x.bValueTargets).HasFieldName("m_bValueTargets").ToColumn("m_b_vl_trgets_double_list_p_id");
            configuration.HasAssociation<PersistentData.DoubleList_p>(x => x.DensityTargets).HasFieldName("m_densityTargets").ToColumn("m_dnsty_trgts_double_list_p_id");
        }

        /// <summary>
        /// Maps UnitValues_p: a tree id, four scalar columns and two ordered lists of references to
        /// other persistent objects.
        /// </summary>
        public Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitValues_p> GetUnitValues_pMappingConfiguration()
        {
            Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitValues_p> unitValues_pMapping = new Telerik.OpenAccess.Metadata.Fluent.MappingConfiguration<PersistentData.UnitValues_p>();
            unitValues_pMapping.MapType().WithDataAccessKind(Telerik.OpenAccess.DataAccessKind.ReadWrite).WithConcurencyControl(Telerik.OpenAccess.OptimisticConcurrencyControlStrategy.Changed).WithCacheStrategy(Telerik.OpenAccess.Metadata.CacheStrategy.No).Inheritance(Telerik.OpenAccess.InheritanceStrategy.Flat).ToTable("unit_values_p");
            unitValues_pMapping.HasProperty(x => x.TreeID).HasFieldName("m_TreeID").ToColumn("m__tree_i_d");
            unitValues_pMapping.HasProperty(x => x.FirstMeasurementToEvaluateBot).HasFieldName("m_firstMeasurementToEvaluateBot").ToColumn("m_frst_msrment_to_evaluate_bot");
            unitValues_pMapping.HasProperty(x => x.FirstMeasurementToEvaluateTop).HasFieldName("m_firstMeasurementToEvaluateTop").ToColumn("m_frst_msrment_to_evaluate_top");
            unitValues_pMapping.HasProperty(x => x.StripNrsBottomManual).HasFieldName("m_stripNrsBottomManual").ToColumn("m_strip_nrs_bottom_manual");
            unitValues_pMapping.HasProperty(x => x.StripNrsTopManual).HasFieldName("m_stripNrsTopManual").ToColumn("m_strip_nrs_top_manual");
            // ReportZonesArray is an ordered list of BoolList_p references. Each row of
            // unit_values_p_bool_list_p stores a BoolList_p id in bool_list_p_id, its seq position
            // and the owner in unit_values_p_id.
            unitValues_pMapping.HasProperty<PersistentData.BoolList_p>(x => x.ReportZonesArray).HasFieldName("m_reportZonesArray").WithValueColumn("bool_list_p_id").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("unit_values_p_id").WithTable("unit_values_p_bool_list_p");
            // UnitList is stored the same way in unt_vles_p_unit_bound_values_p, one row per
            // UnitBoundValues_p reference. Because seq is kept, the order of units is restored on
            // load.
            unitValues_pMapping.HasProperty<PersistentData.UnitBoundValues_p>(x => x.UnitList).HasFieldName("m_unitList").WithValueColumn("unit_bound_values_p_id").WithValueOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithSequenceColumn("seq").WithSequenceColumnOpenAccessType(Telerik.OpenAccess.OpenAccessType.Int32).WithForeignKey("unit_values_p_id").WithTable("unt_vles_p_unit_bound_values_p");
            return unitValues_pMapping;
        }

        #endregion
    }
}
