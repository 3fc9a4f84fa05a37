/*
 * The tests cover two helpers: comparing an old and a new version of a table, and ordering items
 * so each comes after the items it depends on. Compare pairs columns by name, not by position, and
 * reports added, dropped and altered columns, listing the changed properties of each altered
 * column. TopologicalSort takes either a single parent per item or a set of them.
 * OrderTablesByDependency on a root puts tables caught in a reference cycle after all the others.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.Extensions.Database.Differencing;
using Ixvatro.Biml.Extensions.Utility;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Table;
using Xunit;

namespace Ixvatro.Tests.BimlExtensions
{
    public class DifferencingAndDependencyTests
    {
        /// <summary>
        /// Every table gets an Int32 Id column, plus one reference column per referenced table,
        /// named after that table plus "Id". For example, Table("Order", customer) adds a column
        /// CustomerId that points at customer.
        /// </summary>
        private static AstTableNode Table(string name, params AstTableNode[] references)
        {
            var table = new AstTableNode(null) { Name = name };
            table.Columns.Add(new AstTableColumnNode(null) { Name = "Id", DataType = DbType.Int32 });
            foreach (var referenced in references)
            {
                table.Columns.Add(new AstTableColumnTableReferenceNode(null) { Name = referenced.Name + "Id", Table = referenced });
            }

            return table;
        }

        [Fact]
        public void ComparingTablesGivesTheAddedAndTheChangedColumns()
        {
            var oldTable = new AstTableNode(null) { Name = "Customer" };
            oldTable.Columns.Add(new AstTableColumnNode(null) { Name = "Id", DataType = DbType.Int32 });
            oldTable.Columns.Add(new AstTableColumnNode(null) { Name = "Name", DataType = DbType.String, Length = 50 });
            var newTable = new AstTableNode(null) { Name = "Customer" };
            newTable.Columns.Add(new AstTableColumnNode(null) { Name = "Id", DataType = DbType.Int32 });
            newTable.Columns.Add(new AstTableColumnNode(null) { Name = "Name", DataType = DbType.String, Length = 100, IsNullable = true });
            newTable.Columns.Add(new AstTableColumnNode(null) { Name = "Email", DataType = DbType.String, Length = 200 });

            // The old table is the receiver and the new table the argument, so Email counts as
            // added and not as dropped.
            AlterTableDifference difference = oldTable.Compare(newTable);

            Assert.Equal(new[] { "Email" }, difference.AddColumns.Select(item => item.Name));
            Assert.Empty(difference.DropColumns);
            AlterColumnDifference changed = Assert.Single(difference.AlterColumns);
            Assert.Equal("Name", changed.NewColumn.Name);
            // Name goes from length 50 to 100 and gains IsNullable, so exactly these two property
            // names are listed, in this order. Id is unchanged and is not listed.
            Assert.Equal(new[] { "Length", "IsNullable" }, changed.AlteredPropertyNames);
        }

        [Fact]
        public void DroppingTwoMiddleColumnsNamesBothAndAltersNone()
        {
            var oldTable = new AstTableNode(null) { Name = "Customer" };
            var newTable = new AstTableNode(null) { Name = "Customer" };
            foreach (var name in new[] { "Id", "Phone", "Fax", "Name" })
            {
                oldTable.Columns.Add(new AstTableColumnNode(null) { Name = name, DataType = DbType.Int32 });
            }

            newTable.Columns.Add(new AstTableColumnNode(null) { Name = "Id", DataType = DbType.Int32 });
            newTable.Columns.Add(new AstTableColumnNode(null) { Name = "Name", DataType = DbType.Int32 });

            // Id and Name change position but match by name, so only Phone and Fax are reported,
            // in their old order.
            AlterTableDifference difference = oldTable.Compare(newTable);

            Assert.Equal(new[] { "Phone", "Fax" }, difference.DropColumns.Select(item => item.Name));
            Assert.Empty(difference.AlterColumns);
        }

        // An inserted column is added alone, and a column dropped while another is added is a drop
        // and an add, not a rename.
        [Theory]
        [InlineData("Id,Currency,Amount,Note", "Currency", "")]
        [InlineData("Id,Currency,Note", "Currency", "Amount")]
        public void ComparingPairsEachNewColumnWithTheOldColumnOfItsName(string newColumns, string added, string dropped)
        {
            var oldTable = new AstTableNode(null) { Name = "Invoice" };
            var newTable = new AstTableNode(null) { Name = "Invoice" };
            foreach (var name in new[] { "Id", "Amount", "Note" })
            {
                oldTable.Columns.Add(new AstTableColumnNode(null) { Name = name });
            }

            foreach (var name in newColumns.Split(','))
            {
                newTable.Columns.Add(new AstTableColumnNode(null) { Name = name });
            }

            // In the first case, Amount and Note keep their names, so only Currency is added. In
            // the second case, Currency takes Amount's position, yet with no match by name it
            // counts as an added column, and Amount counts as dropped.
            AlterTableDifference difference = oldTable.Compare(newTable);

            Assert.Equal(added, string.Join(",", difference.AddColumns.Select(item => item.Name)));
            Assert.Equal(dropped, string.Join(",", difference.DropColumns.Select(item => item.Name)));
            Assert.Empty(difference.AlterColumns);
        }

        [Fact]
        public void TopologicalSortByASingleRelationStopsAtARootsNullRelation()
        {
            // Here each item has at most one parent. OrderLine maps to Order, and Order maps to
            // null, which ends the chain, so Order comes first.
            var sorted = DependencyAnalysis.TopologicalSort(new[] { "OrderLine", "Order" }, item => item.EndsWith("Line") ? "Order" : null);

            Assert.Equal(new[] { "Order", "OrderLine" }, sorted);
        }

        [Fact]
        public void TopologicalSortPutsEveryTableAfterTheTablesItsForeignKeysReference()
        {
            var customer = Table("Customer");
            var product = Table("Product");
            var order = Table("Order", customer);
            var orderLine = Table("OrderLine", order, product);

            // Each table depends on the tables its reference columns point at, and a table can
            // have several of them, as OrderLine has Order and Product.
            var sorted = DependencyAnalysis.TopologicalSort(
                new[] { orderLine, order, customer, product },
                table => table.Columns.OfType<AstTableColumnTableReferenceNode>().Select(column => column.Table)).ToList();

            // All four tables are returned, and the checks that follow require only that each
            // table comes after the tables it references. The order between tables that do not
            // depend on each other is not fixed.
            Assert.Equal(4, sorted.Count);
            Assert.True(sorted.IndexOf(customer) < sorted.IndexOf(order));
            Assert.True(sorted.IndexOf(order) < sorted.IndexOf(orderLine));
            Assert.True(sorted.IndexOf(product) < sorted.IndexOf(orderLine));
        }

        [Fact]
        public void OrderingByDependencyPutsTablesInACycleLastEachOnce()
        {
            var root = new AstRootNode(null);
            var a = Table("A");
            var b = Table("B", a);
            var c = Table("C");
            // Adding this column closes the cycle: B already references A, and now A references B.
            // D references C, which has no references.
            a.Columns.Add(new AstTableColumnTableReferenceNode(null) { Name = "BId", Table = b });
            var d = Table("D", c);
            // The tables are added in an order that is not their dependency order, so the result
            // cannot just reflect the order of insertion.
            foreach (var table in new[] { a, d, b, c })
            {
                root.Tables.Add(table);
            }

            var ordered = root.OrderTablesByDependency().ToList();

            // C and D are outside the cycle, so they come first, with C ahead of D because D
            // references it.
            Assert.Equal(new[] { c, d }, ordered.Take(2));
            // A and B come last, in either order, because the comparison uses sets.
            Assert.Equal(new HashSet<AstTableNode> { a, b }, new HashSet<AstTableNode>(ordered.Skip(2)));
            // A count of four means no table in the cycle is output twice.
            Assert.Equal(4, ordered.Count);
        }
    }
}
