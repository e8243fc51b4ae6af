using System;
using System.IO;

namespace Catalog4
{
	/// <summary>
	/// Интерфейс обработчиков команд приложения
	/// </summary>
	interface ICommandHandler
	{
		/// <summary>
		/// Выполнение команды
		/// </summary>
		/// <returns>Вывод результата работы команды</returns>
		string Execute();
	}

    class Program
    {
        static void Main(string[] args)
        {
			try
			{
				// Any argument count other than one exits silently with no output.
				if (args.Length != 1)
				{
					return;
				}
				// Extension decides the handler; an unknown extension yields null and prints
				// nothing.
				ICommandHandler handler = GetCommandHandler(args[0]); 
                if (handler != null)
                {
                    Console.WriteLine(handler.Execute());
                }
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc.ToString());
			}
		}

        /// <summary>
        /// Получить обработчик для заданного файла проекта.
        /// </summary>
        /// <param name="file">Путь к файлу</param>
        /// <returns>
        /// Возвращает обработчик для файла; либо <b>null</b>,
        /// если расширение файла не поддерживается приложением.
        /// </returns>
       private static ICommandHandler GetCommandHandler(string file)
       {
           // Comparison is case-insensitive, so ".3DML" and ".3dml" both match.
           switch (Path.GetExtension(file).ToLowerInvariant())
           {
               case ".3dml":
                   return new CommandHandler3DML(file);
               case ".xml":
                   return new CommandHandlerPhotoMesh(file);
               case ".3dmp":
                   return new CommandHandler3DMP(file);
           }
       
           return null;
       }
    }
}
