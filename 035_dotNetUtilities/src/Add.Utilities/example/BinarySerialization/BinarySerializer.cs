using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Add.Utilities.Serializers
{
    /// <summary>
    /// Класс, реализующий бинарную сериализацию любых объектов, включая WCF-объекты.
    /// </summary>
    public static class BinarySerializer
    {
        /// <summary>
        /// Сериализует объект в byte-массив
        /// </summary>
        /// <param name="graph">Что сериализуем</param>
        /// <returns>Результат сериализации</returns>
        public static byte[] Serialize(object graph)
        {
            // Every type in the graph must be [Serializable] or ISerializable, otherwise
            // BinaryFormatter throws SerializationException.
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                // The stream records type names, so renaming or moving a type breaks reading data
                // written earlier.
                formatter.Serialize(stream, graph);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Десериализует объект из byte-массива
        /// </summary>
        /// <param name="data">byte-массив объекта</param>
        /// <param name="binder">SerializationBinder, если он задан</param>
        /// <returns>Полученный объект</returns>
        public static object Deserialize(byte[] data, SerializationBinder binder = null)
        {
            // A null data array throws from the MemoryStream constructor.
            using (var stream = new MemoryStream(data))
            {
                var formatter = new BinaryFormatter();
                // When a binder is given, it maps the type names stored in the stream to types.
                // Without one, those names are used directly.
                if (binder != null)
                    formatter.Binder = binder;
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Сериализует объект в файл. В случае, если задан уже существующий файл, то будет 
        /// выполнена перезапись файла.
        /// </summary>
        /// <param name="filePath">Путь к сериализуемому объекту</param>
        /// <param name="obj">Сериализуемый объект</param>
        public static void Serialize(string filePath, Object obj)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentException("'filePath' should not be null or empty string.");

            if (obj == null)
                throw new ArgumentNullException("obj");

            FileInfo fileInfo = new FileInfo(filePath);
            // Create truncates an existing file before anything is written, so a serialization
            // error leaves it empty or partial.
            using (FileStream stream = fileInfo.Create())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Flush();
            }
        }
        /// <summary>
        /// Десериализует объект из файла.
        /// </summary>
        /// <param name="filePath">Путь к десериализуемому файлу</param>
        /// <returns>Объект, полученный из файла или null в случае, если файл не найден.</returns>
        public static object Deserialize(string filePath, SerializationBinder binder = null)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentException("'filePath' should not be null or empty string.");

            // A missing file gives null instead of an exception. Serialize rejects null, so a file
            // it wrote never yields null.
            if (!File.Exists(filePath))
                return null;

            FileInfo fileInfo = new FileInfo(filePath);
            using (FileStream stream = fileInfo.OpenRead())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                if (binder != null)
                    formatter.Binder = binder;
                return formatter.Deserialize(stream);
            }
        }
    }
}
