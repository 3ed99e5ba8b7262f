/*
 * Tests PersistentDataHolder_p on its own, then ScoringSettings_p, GRAColTargets_p and the
 * pass-code check against a database that Host.Start sets up. The holder accepts a fixed set of
 * value types, flagged by DataIsCommonType, and drops others. The settings tests change values in
 * one session, then call Host.Reconnect and Host.Initialize to reload the tree as a new start
 * would. The later asserts therefore show what reached the database, not what stayed in memory.
 */
using System;
using System.Collections.Generic;
using Base.Services.MessagingService;
using PersistentData;
using TestSupport;
using Xunit;

namespace PersistentData.Tests
{
    public class HolderAndSettingsTests
    {
        [Fact]
        public void HolderKeepsEachKindOfValue()
        {
            DateTime measured = new DateTime(2020, 5, 6, 7, 8, 9);
            // The ten kinds the holder keeps: int, double, string, DateTime, the four list types,
            // DataDictionary_p and bool.
            object[] values = { 42, 2.5, "text", measured, new BoolList_p(), new DoubleList_p(), new IntegerList_p(), new StringList_p(), new DataDictionary_p(), true };

            foreach (object value in values)
            {
                PersistentDataHolder_p holder = new PersistentDataHolder_p(value);
                Assert.True(holder.DataIsCommonType);
                Assert.Equal(value, holder.PersistentValue);

                // Assigning through PersistentValue after the parameterless constructor must keep
                // the same kinds.
                PersistentDataHolder_p assigned = new PersistentDataHolder_p();
                assigned.PersistentValue = value;
                Assert.Equal(value, assigned.PersistentValue);
            }

            // A long is not among them: DataIsCommonType is false and the value reads back as
            // null.
            PersistentDataHolder_p other = new PersistentDataHolder_p(42L);
            Assert.False(other.DataIsCommonType);
            Assert.Null(other.PersistentValue);
            // The accepted string is kept, and the float assigned after it is dropped without an
            // exception and without clearing the string.
            other.PersistentValue = "kept";
            other.PersistentValue = 1.5f;
            Assert.Equal("kept", other.PersistentValue);
        }

        [Fact]
        public void HolderIsCopiedIntoAnotherTree()
        {
            PersistentDataHolder_p holder = new PersistentDataHolder_p(new IntegerList_p(new[] { 1, 2 }));
            holder.TreeID = 3;

            // Cloning into tree 8 copies the held list and gives it the new tree id. Adding 3 to
            // the copy gives "1;2;3" while the original stays "1;2".
            PersistentDataHolder_p copy = (PersistentDataHolder_p)holder.clone(false, 8);
            ((IntegerList_p)copy.PersistentValue).add(3);

            Assert.Equal(8, copy.TreeID);
            Assert.Equal(8, ((IntegerList_p)copy.PersistentValue).TreeID);
            Assert.Equal("1;2;3", copy.PersistentValue.ToString());
            Assert.Equal("1;2", holder.PersistentValue.ToString());
            // A plain double is carried over unchanged.
            Assert.Equal(2.5, ((PersistentDataHolder_p)new PersistentDataHolder_p(2.5).clone(false, 1)).PersistentValue);
        }

        [Fact]
        public void ScoringSettingsAreStoredNamedValues()
        {
            Host.Start();
            MainThread.Run(() =>
            {
                // The settings node comes from the tree that Host.Start built.
                ScoringSettings_p settings = (ScoringSettings_p)Host.Node("ScoringSettings").PersistentData;
                // setEntry is called inside a transaction so that the commit stores the entries.
                ObjectScopeProvider.BeginTransaction();
                settings.setEntry("DeltaE", 2.0);
                settings.setEntry("Density", 0.1);
                // Setting DeltaE again replaces its value, leaving two entries with DeltaE at 3.0.
                settings.setEntry("DeltaE", 3.0);
                ObjectScopeProvider.CommitTransaction();
            });

            // Reconnect drops the provider and the cached ids, and Initialize reloads the tree, so
            // the reads below see stored values.
            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                ScoringSettings_p settings = (ScoringSettings_p)Host.Node("ScoringSettings").PersistentData;
                Assert.Equal(2, settings.noOfEntries());
                Assert.Equal(3.0, settings.getEntry("DeltaE"));
                // A name that is not stored gives -1.
                Assert.Equal(-1, settings.getEntry("Missing"));
                // checkEntries is true only when every listed name is present.
                Assert.True(settings.checkEntries(new List<string> { "DeltaE", "Density" }));
                Assert.False(settings.checkEntries(new List<string> { "DeltaE", "Missing" }));
            });
        }

        [Fact]
        public void GRAColTargetsAreInitialisedChangedAndReset()
        {
            Host.Start();
            List<object> sent = new List<object>();
            // Records each payload of the change message so the test can count how often it is
            // sent.
            MessageHandler changed = payload => sent.Add(payload);
            MessagingManager.AttachMessage("/GRACoL/AutomaticPaperWhite_abChanged", changed);
            try
            {
                MainThread.Run(() =>
                {
                    GRAColTargets_p targets = (GRAColTargets_p)Host.Node("GRAColTargets").PersistentData;
                    targets.init();
                    targets.setHCTarget("NDMinusPaperCMY", 0.3);
                    targets.setSCTarget("LWithPaperK", 40);
                    // Setting AutoCalcTargets to true twice sends a single message with payload
                    // true, so the message follows a change of value rather than each assignment.
                    targets.AutoCalcTargets = true;
                    targets.AutoCalcTargets = true;
                });
            }
            finally
            {
                // Detaching in finally means a failing test leaves no handler attached for the
                // tests after it.
                MessagingManager.DetachMessage("/GRACoL/AutomaticPaperWhite_abChanged", changed);
            }
            Assert.Equal(new object[] { true }, sent);

            Host.Reconnect("LocalConnection");
            Host.Initialize();
            MainThread.Run(() =>
            {
                GRAColTargets_p targets = (GRAColTargets_p)Host.Node("GRAColTargets").PersistentData;
                Assert.True(targets.AutoCalcTargets);
                Assert.Equal(0.3, targets.getHCTarget("NDMinusPaperCMY"));
                // NDMinusPaperCMY's HR target reads 0.54 even though only its HC target was set.
                Assert.Equal(0.54, targets.getHRTarget("NDMinusPaperCMY"));
                Assert.Equal(40, targets.getSCTarget("LWithPaperK"));
                Assert.Equal(-1, targets.getHRTarget("Missing"));
                // The SC group has ten value types; an unknown group gives null.
                Assert.Equal(10, targets.getValueTypes("SC").Count);
                Assert.Null(targets.getValueTypes("XY"));

                // A second init keeps the stored 0.3, so init does not overwrite values that
                // already exist.
                targets.init();
                Assert.Equal(0.3, targets.getHCTarget("NDMinusPaperCMY"));
                // resetToDefaults sets HC NDMinusPaperCMY to 0.25 and SC NDWithPaperCMY to 0.96.
                targets.resetToDefaults();
                Assert.Equal(0.25, targets.getHCTarget("NDMinusPaperCMY"));
                Assert.Equal(0.96, targets.getSCTarget("NDWithPaperCMY"));
            });
            // The reset is written to the tables: 0.25, and 39.7 in place of the 40 set earlier.
            Assert.Equal(new[] { "0.25" }, Host.Rows("SELECT val FROM g_r__cl_trgets_p_m__h_c_values WHERE mapkey = N'NDMinusPaperCMY'"));
            Assert.Equal(new[] { "39.7" }, Host.Rows("SELECT val FROM g_r__cl_trgets_p_m__s_c_values WHERE mapkey = N'LWithPaperK'"));
        }

        [Fact]
        public void ThePassCodeMustFitTheLicence()
        {
            Host.Start();
            List<string> shown = null;

            MainThread.Run(() =>
            {
                // With the pass code from a first start, checkPassCode shows no dialog.
                Assert.Empty(Dialogs.Run(PersistentDataHandler.checkPassCode));
                ObjectScopeProvider.BeginTransaction();
                // Replacing the stored 1024 with 2048 makes the pass code fail the check.
                Host.Node("PermissionData").PersistentData.PersistentValue = 2048;
                ObjectScopeProvider.CommitTransaction();
                shown = Dialogs.Run(PersistentDataHandler.checkPassCode);
            });

            // Exactly one dialog is shown, ending with the permission failure message.
            Assert.EndsWith("Failed to get database access permission", Assert.Single(shown));
        }
    }
}
