/*
 * Serializes localization backups, grouped by an outer string key into uint-keyed and string-keyed
 * tables, to a protobuf file. The constructor only stores the path and the dictionaries, and Write
 * encodes them and overwrites the file.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

namespace StringTool.Protobuf
{
	[ProtoContract]
	public class LocalizationBackup
	{
		[ProtoMember(1)] public Dictionary<string, Dictionary<uint, string>> UIntKeyDict;

		[ProtoMember(2)] public Dictionary<string, Dictionary<string, string>> StringKeyDict;
	}


	public class ProtoGeneratorBackup
	{
		private readonly LocalizationBackup _pack;

		private readonly string _path;

		public ProtoGeneratorBackup(string path, Dictionary<string, Dictionary<uint, string>> uintDict, Dictionary<string, Dictionary<string, string>> strDict)
		{
			_path = path;
			_pack = new LocalizationBackup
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

				// Serializing leaves the stream position at the end, so it is rewound before the
				// bytes are copied out.
				ms.Position = 0;
				ms.Read(buffer, 0, buffer.Length);
			}

			File.WriteAllBytes(_path, buffer);
		}
	}
}
