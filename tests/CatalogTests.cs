/*
 * Runs the built Catalog4.exe under mono on project files written into a fresh temporary folder,
 * and compares its standard output with carriage returns removed and ends trimmed. Database makes
 * a .3dml SQLite file from SQL value lists, and Write makes any other file. NewFolder and Run are
 * internal static so that UploadTests can reuse them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the built Catalog4.exe under Mono on project files written here.
    /// </summary>
    public class CatalogTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string _folder = NewFolder();

        internal static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        internal static string Run(string program, params string[] args)
        {
            // Each argument is wrapped in double quotes and joined with spaces, so a path such as
            // /tmp/a b.xml stays one argument.
            var info = new ProcessStartInfo(program, string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                // Output is read to the end before waiting, so the child never blocks on a full
                // pipe. Standard error is not captured, so the exception names the tests look for
                // must reach standard output.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        string Catalog(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalog4.exe");
            return Run("mono", new[] { exe }.Concat(args).ToArray());
        }

        string Write(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        string Database(params string[] rows)
        {
            var path = Path.Combine(_folder, Guid.NewGuid() + ".3dml");
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // Each row is spliced in as INSERT INTO Projects VALUES (row); and every
                    // statement runs in the one ExecuteNonQuery, so a call with no rows leaves an
                    // empty table.
                    command.CommandText = "CREATE TABLE Projects (Name TEXT, Description TEXT, Tags TEXT, Projection TEXT, State INTEGER, " +
                        "BestResolution REAL, WorstResolution REAL, MinX REAL, MinY REAL, MinZ REAL, MaxX REAL, MaxY REAL, MaxZ REAL, Guid TEXT);" +
                        string.Concat(Array.ConvertAll(rows, r => "INSERT INTO Projects VALUES (" + r + ");"));
                    command.ExecuteNonQuery();
                }
            }
            return path;
        }

        [Fact]
        public void Prints_first_project_of_3dml()
        {
            // Only the first row is expected in the output. State is not printed, and doubles
            // print in short form: 2.25 stays 2.25 and 1 prints as 1.
            var output = Catalog(Database(
                "'City', 'Old town', 'roads', 'EPSG:32636', 65535, 0.5, 2.25, 1, 2, 3, 4, 5, 6.5, 'a1b2'",
                "'Other', '', '', '', 65535, 1, 1, 0, 0, 0, 0, 0, 0, 'c3'"));

            Assert.Equal(
                "Name=City\nDescription=Old town\nTags=roads\nProjection=EPSG:32636\nBestResolution=0.5\nWorstResolution=2.25\n" +
                "MinX=1\nMinY=2\nMinZ=3\nMaxX=4\nMaxY=5\nMaxZ=6.5\nGuid=a1b2",
                output.Replace("\r", "").Trim());
        }

        [Fact]
        public void Prints_3dmp_project_with_and_without_box()
        {
            var output = Catalog(Write("a.3dmp",
                "<Project><Description>Harbour</Description><Tags>sea</Tags><Projection>WGS84</Projection>" +
                "<OutputPath>/maps/out</OutputPath><BBox>1.5 -2 3 4.25</BBox></Project>"));
            Assert.Equal("Description=Harbour\nTags=sea\nProjection=WGS84\nMinX=1.5\nMinY=-2\nMaxX=3\nMaxY=4.25\nOutputPath=/maps/out",
                output.Replace("\r", "").Trim());

            output = Catalog(Write("b.3dmp", "<Project><Description>D</Description><Tags /><Projection>P</Projection><OutputPath>O</OutputPath></Project>"));
            // Without BBox, an empty line stands where the box lines would be, and an empty Tags
            // element prints as an empty value.
            Assert.Equal("Description=D\nTags=\nProjection=P\n\nOutputPath=O", output.Replace("\r", "").Trim());
        }

        [Fact]
        public void Prints_xml_project()
        {
            var output = Catalog(Write("p.xml", "<Project><Projection>UTM 36N</Projection><BBox>1 2 3 4 5 6.25</BBox></Project>"));
            Assert.Equal("Projection=UTM 36N\nMinX=1\nMinY=2\nMinZ=3\nMaxX=4\nMaxY=5\nMaxZ=6.25", output.Replace("\r", "").Trim());
        }

        [Fact]
        public void Reports_errors_and_ignores_other_input()
        {
            // An empty table and a first row with State 1 must each end in the named exception
            // rather than in printed fields.
            Assert.Contains("InvalidOperationException", Catalog(Database()));
            Assert.Contains("NotSupportedException", Catalog(Database("'N', '', '', '', 1, 1, 1, 0, 0, 0, 0, 0, 0, 'g'")));

            var missing = Path.Combine(_folder, "missing.3dml");
            Assert.Contains("Exception", Catalog(missing));
            // Opening a missing database must not create it.
            Assert.False(File.Exists(missing));

            var bad = Catalog(Write("bad.3dmp", "<Project><Description>D</Description><Tags>T</Tags><Projection>P</Projection>" +
                "<OutputPath>O</OutputPath><BBox>1 x 3 4</BBox></Project>"));
            Assert.Contains("FormatException", bad);
            // The bad number does not stop the fields around it from being printed.
            Assert.Contains("Projection=P", bad);
            Assert.Contains("OutputPath=O", bad);

            var xml = Write("p.xml", "<Project><Projection>P</Projection></Project>");
            // Nothing is printed for an unknown extension, for two arguments even when both are
            // valid, or for no arguments at all.
            Assert.Equal("", Catalog(Write("p.txt", "text")));
            Assert.Equal("", Catalog(xml, xml));
            Assert.Equal("", Catalog());
        }
    }
}
