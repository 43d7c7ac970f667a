using System.IO;
using System.Linq;

namespace Brironix.ERPAnalyser.ProgressFileInfo
{
	/// <summary>
	/// A Progress source file of the PROPATH.
	/// </summary>
	public class ProgressFile
	{
		/// <summary>
		/// Reads the file; throws when it cannot be read.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="proPathDirectory">The PROPATH folder that holds the file.</param>
		public ProgressFile(string filePath, string proPathDirectory)
		{
			byte[] content = File.ReadAllBytes(filePath);
			// Encrypted (xcoded) source is not plain text: it holds control bytes other than tab,
			// line feed, form feed and carriage return.
			XCoded = content.Any(b => b < 0x20 && b != '\t' && b != '\n' && b != '\f' && b != '\r');
		}

		/// <summary>
		/// Gets a value indicating whether the file is encrypted source.
		/// </summary>
		public bool XCoded { get; private set; }
	}
}
