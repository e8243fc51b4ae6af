using System.Globalization;
using ThreeDML;
using ThreeDML.Acute;

namespace Catalog4
{
    /// <summary>
	/// Чтение информации из проекта PhotoMesh
	/// </summary>
	public class CommandHandlerPhotoMesh : ICommandHandler
	{
		/// <summary>
		/// Пути к папке с файлами проектов PhotoMesh
		/// </summary>
        public string Path { get; set; }

        public CommandHandlerPhotoMesh(string filePath)
		{
            Path = filePath;
		}
        
		/// <summary>
		/// Выполнить обработку информации.
		/// </summary>
		public string Execute()
		{
			var parser = new AcuteParser(Path, null, null, 0);
			// The six box values are read in order MinX, MinY, MinZ, MaxX, MaxY, MaxZ, so the
			// array must hold at least six items.
			var bbox = parser.GetBBox();
			// Invariant culture keeps coordinates machine-independent, e.g. 12.5 never prints as
			// 12,5.
			var culture = CultureInfo.InvariantCulture;
			const string format =
@"
Projection={0}
MinX={1}
MinY={2}
MinZ={3}
MaxX={4}
MaxY={5}
MaxZ={6}";
			return string.Format(
				culture,
				format,
				parser.GetProjection(),
				bbox[0],
				bbox[1],
				bbox[2],
				bbox[3],
				bbox[4],
				bbox[5]);
		}
	}
}
