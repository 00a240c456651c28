using Newtonsoft.Json;
using System;
using System.IO;

namespace Faces.Common
{
    /// <summary>
    /// Обертка для всех объектов, у которых есть дата последней модификации.
    /// Применяется для записи и чтения файлов в формате JSON.
    /// </summary>
    /// <typeparam name="T">Обертываемый тип.</typeparam>
    public class ArrayPoint<T>
    {
        /// <summary>
        /// Создать обертку с заданными объектом.
        /// </summary>
        /// <param name="data"></param>
        public ArrayPoint(T data)
        {
            Data = data;
        }

        /// <summary>
        /// Создать обертку c пустым объектом.
        /// </summary>
        public ArrayPoint()
        {
        }

        /// <summary>
        /// Обертываемый объект.
        ///  </summary>
        public T Data { get; set; }

        /// <summary>
        /// Дата последней модификации файла.
        ///  </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        ///Сохранить обертываемый объект в JSON файл.
        ///  </summary>
        /// <param name="file">Имя файла для сохранения.</param>
        /// <param name="array">Обертываемый объект.</param>
        public static void SaveArray(string file, T array)
        {
            // Only the wrapped object is written; LastModified is not stored and is rebuilt from
            // the file's write time on load.
            var json = JsonConvert.SerializeObject(array);
            // FileMode.Create truncates an existing file, so a failure after this point leaves a
            // partial or empty file.
            using (var writer = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))           
            using (TextWriter textWriter = new StreamWriter(writer))
                textWriter.WriteLine(json);
        }

        /// <summary>
        /// Загрузить обертываемый объект из JSON файла.
        /// </summary>
        /// <param name="file">Имя файла.</param>
        /// <returns>Обертка.</returns>
        public static ArrayPoint<T> LoadArray(string file)
        {
            var fi = new FileInfo(file);
            var e = default(T);
            var time = DateTime.MinValue;
            // A missing file yields default(T) and DateTime.MinValue rather than an exception.
            if (fi.Exists)
            {
                time = fi.LastWriteTime;
                var reader = new FileStream(file, FileMode.Open, FileAccess.Read); 
                TextReader textReader = new StreamReader(reader);
                // Malformed JSON is swallowed, so callers see a null Data with a real LastModified
                // and must check for null.
                try  {  e = JsonConvert.DeserializeObject<T>(textReader.ReadToEnd());  } catch (Exception) { };
                textReader.Close(); reader.Close();
                reader.Dispose();
            }
            // LastModified comes from the file system, so the same data copied to another path can
            // report a different time.
            return new ArrayPoint<T>(e) { LastModified = time };
        }
    }
}
