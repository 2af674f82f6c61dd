/*
 * Checks how a ZPL template is merged with XML or CSV data. XmlPrinter and CsvPrinter are run
 * directly into a memory stream, while the template and print commands are run through the command
 * line against a read-only data file or standard input. The expected outputs show the ^DF header
 * dropped, each ^FN turned into ^FD data, and ^PQ set to the quantity, which is 1 when none is
 * given.
 */
using System.Text;
using System.Xml;
using Xunit;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// Templates: XmlPrinter and CsvPrinter fill a ZPL template's ^FN fields, and the print
    /// command sends the labels to the stand-in printer.
    /// </summary>
    [Collection("Console")]
    public class TemplateTests : IDisposable
    {
        /// <summary>
        /// Field 1 is named "Name" and has the default data "none". Field 2 has no default, so an
        /// unfilled field 2 comes out as a bare ^FS.
        /// </summary>
        private const string Template = "^XA^DFR:T.ZPL^FS^FO9,9^FN1\"Name\"^FDnone^FS^FO9,50^FN2^FS^PQ5^XZ";
        private readonly TempFolder folder = new TempFolder();
        private readonly string templateFile;

        public TemplateTests()
        {
            templateFile = folder.File("template.zpl", Template);
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        /// <summary>
        /// Each child of the root is one label. In the first case "name" fills field "Name" despite
        /// the different case, and FN2 fills field 2. In the second, Phone matches no field, and
        /// the empty b still gives a second label with defaults.
        /// </summary>
        [Theory]
        [InlineData("<l><a><name>Ann</name><FN2>Oslo</FN2></a></l>", "^XA^FO9,9^FDAnn^FS^FO9,50^FDOslo^FS^PQ1^XZ\n")]
        [InlineData("<l><a><Phone>5</Phone></a><b/></l>", "^XA^FO9,9^FDnone^FS^FO9,50^FS^PQ1^XZ\n^XA^FO9,9^FDnone^FS^FO9,50^FS^PQ1^XZ\n")]
        public void XmlFillsFieldsByNameOrNumber(string xml, string expected)
        {
            Assert.Equal(expected, Merge(output => XmlPrinter.Print(Data(xml), templateFile, null, output)));
        }

        /// <summary>
        /// The blank first line yields no label, and the quoted value keeps its comma and its
        /// doubled quotes as single ones. In ",x,y" the empty first column gives empty data, and
        /// the third column is dropped because there is no field 3.
        /// </summary>
        [Theory]
        [InlineData("\r\n\"Berg, \"\"B\"\"\"\r\n", "^FDBerg, \"B\"^FS^FO9,50^FS")]
        [InlineData(",x,y", "^FD^FS^FO9,50^FDx^FS")]
        public void CsvFillsFieldsByPosition(string csv, string fields)
        {
            Assert.Equal("^XA^FO9,9" + fields + "^PQ1^XZ\n", Merge(output => CsvPrinter.Print(Data(csv), templateFile, null, output)));
        }

        [Fact]
        public void BadDataQuantityOrTemplateFails()
        {
            Assert.Throws<XmlException>(() => XmlPrinter.Print(Data(""), templateFile, "1", new MemoryStream()));
            Assert.Throws<FormatException>(() => CsvPrinter.Print(Data("a"), templateFile, "x", new MemoryStream()));
            Assert.Throws<ArgumentException>(() => CsvPrinter.Print(Data("a"), null, "1", new MemoryStream()));
        }

        [Fact]
        public void TemplateCommandWritesTheMergedLabels()
        {
            string data = folder.File("data.xml", "<l><a><name>Ann</name><FN2>Oslo</FN2></a></l>");
            string saved = folder.File("out.zpl", "");

            (_, int code) = ReadOnlyFile.While(data, () => Cli.Run("template", data, templateFile, "--xml", "--save", saved));

            Assert.Equal(0, code);
            Assert.Equal("^XA^FO9,9^FDAnn^FS^FO9,50^FDOslo^FS^PQ1^XZ\n", File.ReadAllText(saved));
        }

        [Fact]
        public void PrintSendsEachRowOfStandardInputWithATemplateStoredOnThePrinter()
        {
            using StandIn printer = new StandIn();
            // The file is stored under the name the -t option gives, so the template comes from
            // the printer rather than from a local file.
            printer.State.Files["E:T.ZPL"] = Encoding.UTF8.GetBytes(Template);

            (_, int code) = Cli.Capture(() => ZebraCommandLine.Main(new[] { "print", printer.Address, "-t", "E:T.ZPL", "-q", "2", "--csv" }), "Ann,Oslo\nBob");

            Assert.Equal(0, code);
            // Formats arrive on the printer's threads, so the test waits for both rows. The -q 2
            // option shows up as ^PQ2, and the one-column row Bob leaves field 2 empty.
            printer.Eventually(() => printer.State.Formats.Count >= 2);
            Assert.Equal(new[] { "^XA^FO9,9^FDAnn^FS^FO9,50^FDOslo^FS^PQ2^XZ", "^XA^FO9,9^FDBob^FS^FO9,50^FS^PQ2^XZ" }, printer.State.Formats);
        }

        [Fact]
        public void PrintSendsTheRowsOfADataFileItMayNotWrite()
        {
            using StandIn printer = new StandIn();
            string data = folder.File("data.csv", "Ann,Oslo");

            (string output, int code) = ReadOnlyFile.While(data, () => Cli.Run("print", printer.Address, data, "-t", templateFile, "--csv"));

            // Passing the output as the message shows the command's error text when the exit code
            // is not 0.
            Assert.True(code == 0, output);
            printer.Eventually(() => printer.State.Formats.Count >= 1);
            Assert.Equal(new[] { "^XA^FO9,9^FDAnn^FS^FO9,50^FDOslo^FS^PQ1^XZ" }, printer.State.Formats);
        }

        private static Stream Data(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        private static string Merge(Action<Stream> print)
        {
            MemoryStream output = new MemoryStream();
            print(output);
            return Encoding.UTF8.GetString(output.ToArray());
        }
    }
}
