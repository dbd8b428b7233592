using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// Packs a folder into one gzip file and back. Inside the gzip stream: the file count, then per
/// file its path relative to the folder, its length and its bytes.
/// </summary>
public static class UnityExtensions {
	public static void CompressDirectory(string sInDir, string sOutFile, Action<string> progress) {
		// The archive may lie inside the folder it packs, so it is left out.
		string outPath = Path.GetFullPath(sOutFile);
		string[] files = Directory.GetFiles(sInDir, "*", SearchOption.AllDirectories).Where(f => Path.GetFullPath(f) != outPath).ToArray();
		using (BinaryWriter writer = new BinaryWriter(new GZipStream(File.Create(sOutFile), CompressionMode.Compress))) {
			writer.Write(files.Length);
			foreach (string file in files) {
				string relativePath = Path.GetRelativePath(sInDir, file);
				progress(relativePath);
				byte[] bytes = File.ReadAllBytes(file);
				writer.Write(relativePath);
				writer.Write(bytes.Length);
				writer.Write(bytes);
			}
		}
	}

	public static bool DecompressToDirectory(string sCompressedFile, string sDir, Action<string> progress) {
		if (!File.Exists(sCompressedFile)) {
			return false;
		}
		using (BinaryReader reader = new BinaryReader(new GZipStream(File.OpenRead(sCompressedFile), CompressionMode.Decompress))) {
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				string relativePath = reader.ReadString();
				byte[] bytes = reader.ReadBytes(reader.ReadInt32());
				progress(relativePath);
				string path = Path.Combine(sDir, relativePath);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, bytes);
			}
		}
		return true;
	}
}
