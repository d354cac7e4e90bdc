/*
 * Deep-copies an object by writing it to a memory stream with DataContractSerializer and reading
 * it back. Object references are preserved, so shared and circular references survive the copy.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace SELMELIN.Utilities
{
    public static class ObjectCloner
    {
        // Warning: is not very performant
        public static T Clone<T>(T source) {
            // This check looks for the Serializable attribute and runs before the null test, so a
            // null of a non-serializable type still throws.
            if (!typeof(T).IsSerializable) {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (ReferenceEquals(source, null)) {
                return default(T);
            }
            DataContractSerializer serializer = new DataContractSerializer(typeof(T), null, int.MaxValue, false, true, null);
            
            Stream stream = new MemoryStream();
            using (stream) {
                serializer.WriteObject(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(stream);
            }
        }
    }

}
