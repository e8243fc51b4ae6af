/*
 * Loads a 3DMP project from Path and writes its description, tags, projection, bounding box and
 * output path as key=value lines. The box is formatted by a separate helper, so a failure while
 * reading it does not stop the rest of the report.
 */
using System;
using System.Globalization;

namespace Catalog4
{
	/// <summary>
	/// Чтение информации из файла проекта 3DMP
	/// </summary>
	public class CommandHandler3DMP : ICommandHandler
	{
		/// <summary>
		/// Пути к файлу проекта 3DMP
		/// </summary>
        public string Path { get; set; }

        public CommandHandler3DMP(string filePath)
		{
            Path = filePath;
		}

		/// <summary>
		/// Выполнить обработку информации.
		/// </summary>
		public string Execute()
		{
			var project = new ThreeDML.Project3DMP(Path);

			var culture = CultureInfo.InvariantCulture;
			const string format =
@"
Description={0}
Tags={1}
Projection={2}
{3}
OutputPath={4}
";
			return string.Format(
				culture,
				format,
				project.Description,
				project.Tags,
				project.Projection,
				GetBBoxString(project),
				project.OutputPath);
		}

		private static string GetBBoxString(ThreeDML.Project3DMP project)
		{
			try
			{
                var bbox = project.GetBBox();
				if (bbox == null)
				{
					// With no box, the {3} slot stays empty, which leaves a blank line in the
					// report.
					return string.Empty;
				}

				var culture = CultureInfo.InvariantCulture;
				// The box is read as four values, MinX, MinY, MaxX, MaxY, with no Z.
				const string format = "MinX={0}\r\nMinY={1}\r\nMaxX={2}\r\nMaxY={3}";
				return string.Format(
					culture,
					format,
					bbox[0],
					bbox[1],
					bbox[2],
					bbox[3]);
			}
			catch (Exception exc)
			{
				// The exception text takes the place of the box lines in the report.
				return exc.ToString();
			}
		}
	}
}
