/*
 * Makes a StringWriter report UTF-8 as its encoding, rather than the base class's UTF-16.
 */
namespace IBM.Data.Tools.db2psmd
{
	using System.IO;
	using System.Text;
	using System.Runtime.InteropServices;

	using IBM.Data.Tools.Common;

	[ComVisible(false)]
	public class UTF8StringWriter : StringWriter
	{
		public override Encoding Encoding
		{
			// Only the reported encoding changes; the text is still collected in memory as a .NET
			// string.
			get { return System.Text.Encoding.UTF8; }
		}
	}
}
