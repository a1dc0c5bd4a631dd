/*
 * Writes one string-to-string dictionary straight to a protobuf file as a map, with no wrapping
 * contract class, buffering the encoded bytes in memory before writing them out.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

namespace StringTool.Protobuf
{
	public class ProtoGenerator
	{
		[ProtoMember(127)]
		private readonly Dictionary<string, string> _dict;

		private readonly string _path;

		public ProtoGenerator(string path, Dictionary<string, string> dict)
		{
			_path = path;
			_dict = dict;
		}

		public void Write()
		{
			byte[] buffer;

			using (MemoryStream ms = new MemoryStream())
			{
				Serializer.Serialize(ms, _dict);

				buffer = new byte[ms.Length];

				ms.Position = 0;
				ms.Read(buffer, 0, buffer.Length);
			}

			File.WriteAllBytes(_path, buffer);
		}
	}
}
