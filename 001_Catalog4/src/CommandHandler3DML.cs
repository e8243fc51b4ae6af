/*
 * Opens the SQLite store at Path through a project repository and takes its first project. It
 * rejects that project unless its State equals one fixed value. It then writes the project's name,
 * description, tags, projection, resolutions, bounds and Guid as key=value lines.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Catalog4
{

    /// <summary>
	/// Чтение информации из проекта 3DML
	/// </summary>
	public class CommandHandler3DML : ICommandHandler
	{
		/// <summary>
		/// Пути к папке с файлами проектов 3DML
		/// </summary>
        public string Path { get; set; }

        public CommandHandler3DML(string filePath)
		{
            Path = filePath;
		}
        
		/// <summary>
		/// Выполнить обработку информации.
		/// </summary>
		public string Execute()
		{
			var db = new ThreeDML.Db.Project3DMLRepository(
				ThreeDML.Db.DbDriver.SQLite(Path, true));

			// First() throws if the store holds no project, and any further projects are ignored.
			var project = db.GetProjects().First();
			// A project with any other State throws NotSupportedException, which Main prints.
			if ((int)project.State != 0xFFFF)
			{
				throw new NotSupportedException();
			}

			var culture = CultureInfo.InvariantCulture;
			const string format =
@"
Name={0}
Description={1}
Tags={2}
Projection={3}
BestResolution={4}
WorstResolution={5}
MinX={6}
MinY={7}
MinZ={8}
MaxX={9}
MaxY={10}
MaxZ={11}
Guid={12}
";
			return string.Format(
				culture,
				format,
				project.Name,
				project.Description,
				project.Tags,
				project.Projection,
				project.BestResolution,
				project.WorstResolution,
				project.MinX,
				project.MinY,
				project.MinZ,
				project.MaxX,
				project.MaxY,
				project.MaxZ,
				project.Guid);
		}
	}
}
