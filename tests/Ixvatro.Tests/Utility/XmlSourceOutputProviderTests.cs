/*
 * Tests XmlSourceOutputProvider, which reads an XSD file by path and exposes the DataSet it
 * derives. Each test writes a schema to a random temp file, builds the provider, inspects the
 * tables and column types, and deletes the file in a finally block. Elements that may repeat
 * become tables, a repeated element is linked to its parent through a ulong id column, and a
 * missing file yields a null DataSet rather than an exception.
 */
using System.IO;
using System.Linq;
using Ixvatro.Utility.Ssis;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class XmlSourceOutputProviderTests
    {
        /// <summary>
        /// Orders occurs once and holds repeating Order elements, and each Order holds repeating
        /// Line elements. Id and Sku are attributes; Customer is a simple child element.
        /// </summary>
        private const string Xsd =
@"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""Orders"">
    <xs:complexType>
      <xs:sequence>
        <xs:element name=""Order"" maxOccurs=""unbounded"">
          <xs:complexType>
            <xs:sequence>
              <xs:element name=""Customer"" type=""xs:string"" />
              <xs:element name=""Line"" maxOccurs=""unbounded"">
                <xs:complexType>
                  <xs:attribute name=""Sku"" type=""xs:string"" />
                </xs:complexType>
              </xs:element>
            </xs:sequence>
            <xs:attribute name=""Id"" type=""xs:int"" />
          </xs:complexType>
        </xs:element>
      </xs:sequence>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        [Fact]
        public void RepeatingElementsBecomeTablesLinkedByParentIds()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xsd");
            File.WriteAllText(path, Xsd);
            try
            {
                var dataSet = new XmlSourceOutputProvider(path).DataSet;

                // Names are sorted before comparing, so the order of tables in the DataSet does
                // not matter. The single root Orders must not become a table.
                Assert.Equal(new[] { "Line", "Order" }, dataSet.Tables.Cast<System.Data.DataTable>().Select(table => table.TableName).OrderBy(name => name));
                var order = dataSet.Tables["Order"];
                // Column types follow the xs types: xs:int gives int and xs:string gives string,
                // for attributes and simple child elements alike.
                Assert.Equal(typeof(int), order.Columns["Id"].DataType);
                Assert.Equal(typeof(string), order.Columns["Customer"].DataType);
                // Order_Id is ulong in both tables. It is Order's own row id and, in Line, the
                // reference back to the Order row that holds it.
                Assert.Equal(typeof(ulong), order.Columns["Order_Id"].DataType);
                var line = dataSet.Tables["Line"];
                Assert.Equal(typeof(string), line.Columns["Sku"].DataType);
                Assert.Equal(typeof(ulong), line.Columns["Order_Id"].DataType);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AnElementNameUnderTwoParentsGivesATableForEachNamedByItsPath()
        {
            // The same Line fragment is inserted under both Order and Return, so the one element
            // name Line appears under two parents.
            const string line = @"<xs:sequence><xs:element name=""Line"" maxOccurs=""unbounded""><xs:complexType><xs:attribute name=""Sku"" type=""xs:string"" /></xs:complexType></xs:element></xs:sequence>";
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xsd");
            File.WriteAllText(path, @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema""><xs:element name=""Orders""><xs:complexType><xs:sequence>
  <xs:element name=""Order"" maxOccurs=""unbounded""><xs:complexType>" + line + @"</xs:complexType></xs:element>
  <xs:element name=""Return"" maxOccurs=""unbounded""><xs:complexType>" + line + @"</xs:complexType></xs:element>
</xs:sequence></xs:complexType></xs:element></xs:schema>");
            try
            {
                var dataSet = new XmlSourceOutputProvider(path).DataSet;

                // Each Line table is named by its element path, with segments joined by double
                // underscores (Orders__Order__Line, Orders__Return__Line), while the unique names
                // Order and Return stay plain.
                Assert.Equal(new[] { "Order", "Orders__Order__Line", "Orders__Return__Line", "Return" }, dataSet.Tables.Cast<System.Data.DataTable>().Select(table => table.TableName).OrderBy(name => name));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AMissingFileGivesNoDataSet()
        {
            // The random file name is never created, so construction must not throw and DataSet
            // must be null.
            Assert.Null(new XmlSourceOutputProvider(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xsd")).DataSet);
        }
    }
}
