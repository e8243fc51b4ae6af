// Stand-in for the outside ThreeDML library, which no registry serves: only the members that
// Catalog4's handlers call, reading .3dml (SQLite), .3dmp (XML) and .xml project files for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace ThreeDML.Db
{
    public class DbDriver
    {
        internal string ConnectionString { get; private set; }

        public static DbDriver SQLite(string path, bool readOnly)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path, FailIfMissing = readOnly };
            builder["Read Only"] = readOnly;
            return new DbDriver { ConnectionString = builder.ToString() };
        }
    }

    public class Project3DML
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }
        public string Projection { get; set; }
        public int State { get; set; }
        public double BestResolution { get; set; }
        public double WorstResolution { get; set; }
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }
        public string Guid { get; set; }
    }

    public class Project3DMLRepository
    {
        readonly DbDriver _driver;

        public Project3DMLRepository(DbDriver driver)
        {
            _driver = driver;
        }

        public IEnumerable<Project3DML> GetProjects()
        {
            var projects = new List<Project3DML>();
            using (var connection = new SqliteConnection(_driver.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT Name, Description, Tags, Projection, State, BestResolution, WorstResolution, " +
                        "MinX, MinY, MinZ, MaxX, MaxY, MaxZ, Guid FROM Projects ORDER BY rowid";
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            projects.Add(new Project3DML
                            {
                                Name = reader["Name"] as string,
                                Description = reader["Description"] as string,
                                Tags = reader["Tags"] as string,
                                Projection = reader["Projection"] as string,
                                State = Convert.ToInt32(reader["State"]),
                                BestResolution = Convert.ToDouble(reader["BestResolution"]),
                                WorstResolution = Convert.ToDouble(reader["WorstResolution"]),
                                MinX = Convert.ToDouble(reader["MinX"]),
                                MinY = Convert.ToDouble(reader["MinY"]),
                                MinZ = Convert.ToDouble(reader["MinZ"]),
                                MaxX = Convert.ToDouble(reader["MaxX"]),
                                MaxY = Convert.ToDouble(reader["MaxY"]),
                                MaxZ = Convert.ToDouble(reader["MaxZ"]),
                                Guid = reader["Guid"] as string,
                            });
                }
            }
            return projects;
        }
    }
}

namespace ThreeDML
{
    public class Project3DMP
    {
        readonly XElement _root;

        public string Description { get { return (string)_root.Element("Description"); } }
        public string Tags { get { return (string)_root.Element("Tags"); } }
        public string Projection { get { return (string)_root.Element("Projection"); } }
        public string OutputPath { get { return (string)_root.Element("OutputPath"); } }

        public Project3DMP(string path)
        {
            _root = XDocument.Load(path).Root;
        }

        /// <summary>
        /// "minX minY maxX maxY", or null when the project has no BBox.
        /// </summary>
        public double[] GetBBox()
        {
            var bbox = _root.Element("BBox");
            return bbox == null ? null : ParseNumbers(bbox.Value);
        }

        internal static double[] ParseNumbers(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}

namespace ThreeDML.Acute
{
    public class AcuteParser
    {
        readonly XElement _root;

        /// <summary>
        /// Only the project file is read; the other arguments are accepted and unused.
        /// </summary>
        public AcuteParser(string path, object settings, object log, int options)
        {
            _root = XDocument.Load(path).Root;
        }

        public string GetProjection()
        {
            return (string)_root.Element("Projection");
        }

        /// <summary>
        /// "minX minY minZ maxX maxY maxZ".
        /// </summary>
        public double[] GetBBox()
        {
            return Project3DMP.ParseNumbers((string)_root.Element("BBox"));
        }
    }
}
