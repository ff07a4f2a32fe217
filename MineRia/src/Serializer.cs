using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MineRia
{
    /// <summary>
    /// Provides serialization and deserialization methods
    /// </summary>
    public static class Serializer
    {
        #region Public Methods (2)

        /// <summary>
        /// Deserializes the specified data into an instance of specified type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of data to be deserialized
        /// </typeparam>
        /// <param name="data">
        /// The data to deserialize. 
        /// </param>
        /// <returns>
        /// An instance of <typeparamref name="T"/>
        /// </returns>
        public static T Deserialize<T>(byte[] data)
        {
            if (data == null)
            {
                return default(T);
            }

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    if (stream != null)
                    {
                        stream.Write(data, 0, data.Length);
                        BinaryFormatter formatter = new BinaryFormatter();
                        if (formatter != null)
                        {
                            stream.Position = 0;
                            return (T)formatter.Deserialize(stream);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.Log("Serializer::Deserialize<T>", Ex);
             }
            return default(T);
        }

        /// <summary>
        /// Serializes the contents of the specified instance.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the instance.
        /// </typeparam>
        /// <param name="obj">
        /// The instance of the type
        /// </param>
        /// <returns>
        /// A <see cref="Byte[]"/>
        /// Containing the serialized data.
        /// </returns>
        public static byte[] Serialize<T>(T obj)
        {
            if (obj == null)
            {
                return null;
            }

            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                if (formatter != null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        if (stream != null)
                        {
                            formatter.Serialize(stream, obj);
                            return stream.ToArray();
                        }
                    }
                }
            }
            catch (Exception Ex) {
                ErrorLog.Log("Serializer::Serialize", Ex);
            }
            return null;
        }

        #endregion Public Methods
    }
}
