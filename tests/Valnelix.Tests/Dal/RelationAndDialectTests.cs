using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Dal;
using Xunit;

namespace Valnelix.Tests.Dal
{
    [Collection("Database")]
    public class RelationAndDialectTests
    {
        [Fact]
        public void ReadingsGetTheRoomTheModuleWasInAtTheirDate()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                PWRoom kitchen = PWRoom.Get(0);
                kitchen.Name = "Kitchen";
                kitchen.Store();
                PWRoom hall = PWRoom.Get(0);
                hall.Name = "Hall";
                hall.Store();
                PWModule mod = PWModule.Get(0);
                mod.MACAddress = "000D6F0000A1B2D1";
                mod.Type = PWModule.TYPE_SENSE;
                mod.Store();

                kitchen.AddModule(mod);
                Assert.Same(kitchen, mod.Room);
                // More than a second separates the kitchen assignment, `before` and the move to
                // the hall, so `before` falls only within the kitchen relation.
                Thread.Sleep(1100);
                DateTime before = DateTime.Now;
                Thread.Sleep(1100);
                mod.Room = hall;
                Assert.Equal(hall.Id, mod.RoomId);

                // A reading dated before the move is stored with the room the module had at that
                // date, not the current one.
                PWSenseLog old = PWSenseLog.Get(mod, before, 19.0, 40.0);
                old.Store(mod);
                Assert.Equal(kitchen.Id, old.RoomId);
                // The extra second puts this reading after the move to the hall.
                PWSenseLog now = PWSenseLog.Get(mod, DateTime.Now.AddSeconds(1), 20.0, 41.0);
                now.Store(mod);
                Assert.Equal(hall.Id, now.RoomId);
                Assert.Equal(new List<int> { kitchen.Id }, mod.GetRelatedIds(typeof(PWRoom), before));

                // a deleted module leaves the list, its row and history stay
                mod.Delete();
                // Get still returns the deleted row, flagged as deleted.
                Assert.True(PWModule.Get(mod.Id).IsDeleted);
                Assert.DoesNotContain(mod, PWModule.List);
                // No module is found by the address any more, and the lookup returns an object
                // with id 0.
                Assert.Equal(0, PWModule.GetByAddress("000D6F0000A1B2D1").Id);
            }
        }

        [Fact]
        public void TranslationsAreFoundByExactFormAndCodeInTheAccessDialect()
        {
            // This runs against the Access dialect, where the lookup uses STRCOMP.
            using (TestDatabase db = TestDatabase.FromAccessStandIn())
            {
                Hashtable row = new Hashtable();
                row["ID"] = 7;
                row["Form"] = "MainForm";
                row["Code"] = "{Close}";
                row["en"] = "Close";
                row["nl"] = "Sluiten";
                // The row is inserted directly, so the lookup below depends only on the stored
                // Form and Code.
                PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(PWDataObject.GetTableName(typeof(PWTranslation)), row));
                // _language is static. It is restored in finally so that later tests never see
                // "nl".
                string language = PWClassObject._language;
                PWClassObject._language = "nl";
                try
                {
                    // With no form given, the row is found by its code alone.
                    PWTranslation t = new PWTranslation(null, "{Close}");
                    Assert.Equal(7, t.Id);
                    Assert.Equal("Sluiten", t.Value);
                    // STRCOMP ignores case; the exact check after it does not
                    Assert.Equal(0, new PWTranslation("mainform", "{Close}").Id);
                    t.Value = "Dicht";
                    // Setting Value stores it, and the list by form reads the new text.
                    Assert.Equal("Dicht", PWTranslation.GetListByForm("MainForm", "nl")["{Close}"]);
                    Assert.Contains("nl", PWTranslation.GetSupportedLanguages());
                    Assert.Equal(new List<string> { "MainForm" }, PWTranslation.GetNameSpaces());
                }
                finally
                {
                    PWClassObject._language = language;
                }
            }
        }

        [Fact]
        public void RefusedStatementsAreReportedForcedOnesReturnFalse()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                // ExecuteQuery throws, and the message names the table. ForceQuery returns false
                // for the same statement.
                PWDBException ex = Assert.Throws<PWDBException>(() => PWDBObject.ExecuteQuery("DELETE FROM [NoSuchTable]"));
                Assert.Contains("NoSuchTable", ex.Message);
                Assert.False(PWDBObject.ForceQuery("DELETE FROM [NoSuchTable]"));
                // the minute table exists after the first call: the second changes nothing
                Assert.True(PWMinuteLog.AlterTable(5));
                Assert.True(PWMinuteLog.AlterTable(5));
                // A 5-minute table has 60 / 5 = 12 usage columns, one for each slot of the hour.
                Assert.Equal(12, PWDataObject.GetColumnNames("Minute_Log_5").FindAll(c => c.StartsWith("Usage_")).Count);
                // On an empty table MAX gives a null value, and FetchRow then returns null.
                Assert.Null(PWDBObject.FetchRow("SELECT MAX([LogDate]) AS [ld] FROM [Sense_Log]"));
            }
            // Disposing the test database closes the connection, and any query after that throws.
            Assert.False(PWDBObject.isOpen);
            Assert.Throws<PWDBException>(() => PWDBObject.FetchRow("SELECT 1"));
        }
    }
}
