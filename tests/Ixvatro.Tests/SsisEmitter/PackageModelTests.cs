/*
 * Tests that the SSIS package model writes its executable tree in the XML layout of the target
 * version, and that a property expression reads back its escaped text. BuildPackage makes a
 * package that holds a sequence container, which in turn holds one expression task. Each
 * executable is created against the same Context and given its ObjectName as a DtsProperty. The
 * two version tests emit this package and find the task by its ExecutableType.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Xml;
using Xunit;

namespace Ixvatro.Tests.SsisEmitter
{
    public class PackageModelTests
    {
        /// <summary>
        /// This must match the DtsNamespace set on the package, or no element is found.
        /// </summary>
        private static readonly XNamespace Dts = "www.microsoft.com/SqlServer/Dts";

        private static IPackage BuildPackage(SsisVersion version)
        {
            // Only the output folder, the version and the deployment model are given, and the
            // version is what the tests vary.
            var context = new Context(Path.GetTempPath(), version, SsisDeploymentModel.Package, null, null, null, false, null, null);
            IPackage package = Package.CreatePackage(null, context);
            package.DtsNamespace = "www.microsoft.com/SqlServer/Dts";
            package.ExecutableType = "Package";
            package.Properties.Add(new DtsProperty(package) { Name = "ObjectName", Value = "Load" });

            // The container is created with the package as its parent and is then added to the
            // package's Executables.
            IContainer container = Container.CreateContainer(package, context);
            container.ExecutableType = "STOCK:SEQUENCE";
            container.Properties.Add(new DtsProperty(container) { Name = "ObjectName", Value = "Sequence" });
            package.Executables.Add((Executable)container);

            IExecutable task = Executable.CreateExecutable(container, context);
            task.ExecutableType = "ExpressionTask";
            task.Properties.Add(new DtsProperty(task) { Name = "ObjectName", Value = "Set A" });
            // The task's own data is an ExpressionTask element, which the 2012 test finds again
            // below the task.
            task.ObjectData = new UnencodedXml(new XElement("ExpressionTask", new XAttribute("Expression", "@[User::A] = 1")));
            // The task goes into the container's Executables, not the package's, so it ends up
            // nested one level below the container.
            container.Executables.Add((Executable)task);
            return package;
        }

        [Fact]
        public void Package2012WritesNestedExecutablesWithAttributeProperties()
        {
            var document = XDocument.Parse(BuildPackage(SsisVersion.Ssis2012).EmitAllXml());

            // Single fails if the task is written twice or not at all.
            var task = document.Descendants(Dts + "Executable").Single(item => (string)item.Attribute(Dts + "ExecutableType") == "ExpressionTask");
            Assert.Equal("Set A", (string)task.Attribute(Dts + "ObjectName"));
            // Parent.Parent steps over the element that wraps the container's executables to reach
            // the sequence container.
            Assert.Equal("Sequence", (string)task.Parent.Parent.Attribute(Dts + "ObjectName"));
            Assert.Equal("@[User::A] = 1", (string)task.Descendants("ExpressionTask").Single().Attribute("Expression"));
        }

        [Fact]
        public void Package2008WritesPropertiesAsPropertyElements()
        {
            var document = XDocument.Parse(BuildPackage(SsisVersion.Ssis2008).EmitAllXml());

            var task = document.Descendants(Dts + "Executable").Single(item => (string)item.Attribute(Dts + "ExecutableType") == "ExpressionTask");
            // In the 2008 layout, ObjectName is a Property child element and not an attribute.
            Assert.Null(task.Attribute(Dts + "ObjectName"));
            Assert.Equal("Set A", task.Elements(Dts + "Property").Single(item => (string)item.Attribute(Dts + "Name") == "ObjectName").Value);
        }

        [Fact]
        public void PropertyExpressionReadsItsEscapedTextAsTheExpression()
        {
            var expression = new PropertyExpression(null);
            // The XML parser has already turned &lt; and &amp;&amp; into < and &&, so Value must
            // hold that text with its quotes kept as written.
            expression.ParseInto(new ParserContext(XElement.Parse(@"<DTS:PropertyExpression xmlns:DTS=""www.microsoft.com/SqlServer/Dts"" DTS:Name=""Description"">@[User::A] &lt; 1 &amp;&amp; ""a"" != ""b""</DTS:PropertyExpression>"), expression, null, null, null, false, null));

            Assert.Equal(@"@[User::A] < 1 && ""a"" != ""b""", expression.Value);
        }
    }
}
