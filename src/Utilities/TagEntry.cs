/*
 * Holds a single tag name, returned by ToString, and serializes it as a constant version number
 * followed by the name.
 */
using System;

namespace SelleVan.Utilities
{
	public sealed class TagEntry : ISerializable
	{
		public string Name { get; set; }
		public TagEntry(string name)
		{
			Name = name;
		}
        public TagEntry()
        { }
		public float Version { get { return 1.0f; } }

		public override string ToString()
		{
			return Name;
		}

		public void Write(ISerializer serializer)
		{
			serializer.Write(Version);
			serializer.Write(Name);
		}

		/// <summary>
		/// Reads in Write's order, version first and name second; a name value that is not a string
		/// yields null.
		/// </summary>
		public void Read(IDeserializer deSerializer)
		{
            Double version = Convert.ToDouble(deSerializer.Read());
			Name = deSerializer.Read() as string;
		}
	}
}
