/*
 * Checks transactions over SQLite. Commands and adapters made from a transaction are bound to it,
 * and commit and rollback are tested. It also checks DataModelManager's nested scopes. Shop
 * exposes EnsureTransaction, and a second Shop built from the first shares its unit of work.
 * Scopes opened through either Shop nest in the outermost one, and the unit commits only if every
 * scope was marked.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System.Collections.Generic;
    using System.Data;
    using EvvaVik.ZalriNia.Framework.Data;
    using EvvaVik.ZalriNia.Framework.Tests.Test;
    using NUnit.Framework;

    [TestFixture]
    public class TransactionTest
    {
        private const string Text =
            "Create =\n    CREATE TABLE t (n INTEGER PRIMARY KEY, s TEXT)\n" +
            "Insert =\n    INSERT INTO t (s) VALUES (@s)\n" +
            "Select =\n    SELECT n, s FROM t\n" +
            "Count = SELECT COUNT(*) FROM t\n";

        [Test]
        public void TransactionBindsCommandsAndAdapters()
        {
            using (ICommonDbConnection connection = Db.Open("transaction", Text))
            {
                // An explicit isolation level is passed through when the transaction begins.
                using (ICommonDbTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    ICommonDbCommand insert = transaction.CreateCommand("Insert");
                    Assert.That(insert.Transaction, Is.SameAs(transaction));
                    insert.Parameters.Add("s", "a");
                    insert.ExecuteNonQuery();
                    ICommonDbDataAdapter adapter = transaction.CreateAdapter("Select");
                    Assert.That(adapter.SelectCommand.Transaction, Is.SameAs(transaction));
                    var table = new DataTable();
                    // The adapter runs in the same transaction, so it sees the row inserted before
                    // the commit.
                    Assert.That(adapter.Fill(table), Is.EqualTo(1));

                    Assert.That(transaction.IsAvailable, Is.True);
                    transaction.Commit();
                    // After a commit the transaction is no longer available.
                    Assert.That(transaction.IsAvailable, Is.False);
                }
                // The committed row is visible to a command outside the transaction.
                Assert.That(connection.CreateCommand("Count").ExecuteScalar(), Is.EqualTo(1L));
            }
        }

        [Test]
        public void RollbackLeavesNoRow()
        {
            using (ICommonDbConnection connection = Db.Open("rollback", Text))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    ICommonDbCommand insert = transaction.CreateCommand("Insert");
                    insert.Parameters.Add("s", "a");
                    insert.ExecuteNonQuery();
                    transaction.Rollback();
                    Assert.That(transaction.IsAvailable, Is.False);
                }
                // After the rollback the row is gone.
                Assert.That(connection.CreateCommand("Count").ExecuteScalar(), Is.EqualTo(0L));
            }
        }

        [Test]
        public void NestedScopesCommitOnlyWhenAllAgree()
        {
            using (ICommonDbConnection connection = Db.Open("unit-of-work", Text))
            {
                var shop = new Shop(connection);
                // part is built from shop, so its scopes join shop's unit of work.
                var part = new Shop(shop);
                var notified = new List<string>();
                // Only shop's Notify is handled, so the event from part's insert is not recorded.
                shop.Notify += (sender, e) => notified.Add(e.Message);

                // The last scope to close commits.
                using (TransactionScope outer = shop.Begin())
                {
                    part.Add("a", true);
                    shop.Add("b", true);
                    // All three scopes are marked, so disposing the outer scope commits both rows.
                    outer.MarkToCommit();
                }
                Assert.That(Count(connection), Is.EqualTo(2L));
                Assert.That(notified, Is.EqualTo(new[] { "b" }));

                // One scope without a mark undoes the whole unit, and the log names the manager.
                Kept.Take("dataLog");
                using (TransactionScope outer = shop.Begin())
                {
                    // part's scope closes without a mark, so the whole unit is rolled back even
                    // though the outer scope is marked.
                    part.Add("c", false);
                    outer.MarkToCommit();
                }
                Assert.That(Count(connection), Is.EqualTo(2L));
                // The message names the manager's class.
                StringAssert.Contains("Shop ended without a commit.", Kept.Take("dataLog"));

                using (TransactionScope outer = shop.Begin())
                {
                    part.Add("d", true);
                    outer.MarkToCommit();
                    // IgnoreCommitMark withdraws the outer mark, so d is rolled back and the count
                    // stays 2.
                    outer.IgnoreCommitMark();
                }
                Assert.That(Count(connection), Is.EqualTo(2L));
            }
        }

        private static object Count(ICommonDbConnection connection)
        {
            return connection.CreateCommand("Count").ExecuteScalar();
        }

        private sealed class Shop : DataModelManager
        {
            internal Shop(ICommonDbConnection connection)
                : base(connection)
            {
            }

            internal Shop(Shop shop)
                : base(shop)
            {
            }

            internal TransactionScope Begin()
            {
                // This opens a scope in the manager's unit of work. The scopes are nested, and the
                // last one to close decides the commit.
                return EnsureTransaction();
            }

            internal void Add(string name, bool commit)
            {
                using (TransactionScope scope = EnsureTransaction())
                {
                    ICommonDbCommand insert = scope.Transaction.CreateCommand("Insert");
                    insert.Parameters.Add("s", name);
                    insert.ExecuteNonQuery();
                    // The event is raised before the scope decides, so a rolled-back insert still
                    // notifies.
                    OnNotify(new DataModelEventArgs(1, name));
                    if (commit)
                    {
                        // Only a marked scope lets the unit commit when the outermost scope
                        // closes.
                        scope.MarkToCommit();
                    }
                }
            }
        }
    }
}
