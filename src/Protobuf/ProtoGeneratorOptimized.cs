/*
 * Writes a uint-keyed and a string-keyed lookup table to a protobuf file as a LanguagePack, in
 * fields 1 and 2. The constructor stores references to the dictionaries, so changes made to them
 * before Write still reach the file.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

namespace StringTool.Protobuf
{
	[ProtoContract]
	public class LanguagePack
	{
		[ProtoMember(1)] public Dictionary<uint, string> UIntKeyDict;

		[ProtoMember(2)] public Dictionary<string, string> StringKeyDict;
	}

	public class ProtoGeneratorOptimized
	{
		private readonly LanguagePack _pack;

		private readonly string _path;

		public ProtoGeneratorOptimized(string path, Dictionary<uint, string> uintDict, Dictionary<string, string> strDict)
		{
			_path = path;
			_pack = new LanguagePack
			{
				UIntKeyDict = uintDict,
				StringKeyDict = strDict
			};
		}

		public void Write()
		{
			byte[] buffer;

			using (MemoryStream ms = new MemoryStream())
			{
				Serializer.Serialize(ms, _pack);

				buffer = new byte[ms.Length];

				ms.Position = 0;
				ms.Read(buffer, 0, buffer.Length);
			}

			File.WriteAllBytes(_path, buffer);
		}
	}
}
