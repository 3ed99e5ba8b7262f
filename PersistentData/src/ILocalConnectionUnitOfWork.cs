/*
 * Declares the query surface of a unit of work: it extends the OpenAccess IUnitOfWork and adds one
 * read-only IQueryable property per persistent _p entity type, twenty-two in all. Callers compose
 * LINQ filters on these properties, and because they are IQueryable, each query is built as an
 * expression that runs only when it is enumerated.
 */
namespace PersistentData
{
	using System.Linq;
	using System.Security.Permissions;
	using Telerik.OpenAccess;
	using Telerik.OpenAccess.Metadata;
	using Telerik.OpenAccess.Metadata.Fluent;

	/// <summary>
	/// An implementation serves these entity sets alongside the inherited IUnitOfWork members on
	/// one object.
	/// </summary>
	public interface ILocalConnectionUnitOfWork : IUnitOfWork
	{
		IQueryable<BoolList_p> BoolList_ps
		{
			get;
		}

		IQueryable<ColorBarList_p> ColorBarList_ps
		{
			get;
		}

		IQueryable<ColorBookList_p> ColorBookList_ps
		{
			get;
		}

		IQueryable<DataContainerList_p> DataContainerList_ps
		{
			get;
		}

		IQueryable<DataContainer_p> DataContainer_ps
		{
			get;
		}

		IQueryable<DataDictionary_p> DataDictionary_ps
		{
			get;
		}

		IQueryable<DoubleList_p> DoubleList_ps
		{
			get;
		}

		IQueryable<GRAColTargets_p> GRAColTargets_ps
		{
			get;
		}

		IQueryable<InkList_p> InkList_ps
		{
			get;
		}

		IQueryable<IntegerList_p> IntegerList_ps
		{
			get;
		}

		IQueryable<JobList_p> JobList_ps
		{
			get;
		}

		IQueryable<PersistentDataHolder_p> PersistentDataHolder_ps
		{
			get;
		}

		IQueryable<PressList_p> PressList_ps
		{
			get;
		}

		IQueryable<ScanMeasurementList_p> ScanMeasurementList_ps
		{
			get;
		}

		IQueryable<ScanMeasurementZone_p> ScanMeasurementZone_ps
		{
			get;
		}

		IQueryable<ScanMeasurement_p> ScanMeasurement_ps
		{
			get;
		}

		IQueryable<ScoringSettings_p> ScoringSettings_ps
		{
			get;
		}

		IQueryable<StringList_p> StringList_ps
		{
			get;
		}

		IQueryable<TargetSets_p> TargetSets_ps
		{
			get;
		}

		IQueryable<Targets_p> Targets_ps
		{
			get;
		}

		IQueryable<UnitBoundValues_p> UnitBoundValues_ps
		{
			get;
		}

		/// <summary>
		/// Like every property here, only a getter is declared, so callers can query the set but
		/// cannot replace it.
		/// </summary>
		IQueryable<UnitValues_p> UnitValues_ps
		{
			get;
		}
	}
}
