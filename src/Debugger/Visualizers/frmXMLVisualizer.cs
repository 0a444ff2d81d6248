using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    //the text window, showing an XML or HTML value
    public class frmXMLVisualizer : frmTextVisualizer
    {
        private bool isXML;
        public frmXMLVisualizer(bool isXML, bool isHTML)
        {
            this.isXML = isXML;
            this.Name = "FrmXMLVisualizer";
            this.Text = CNLS.loadString(isXML ? "XML_Visualizer_Title" : "HTML_Visualizer_Title");
        }

        //an XML value is shown indented; an HTML value (or XML that does not parse) as it came
        public void setXml(byte[] raw)
        {
            string text = new StreamReader(new MemoryStream(raw), Encoding.UTF8, true).ReadToEnd();
            if (isXML)
            {
                try
                {
                    text = XDocument.Parse(text).ToString();
                }
                catch (XmlException) { }
            }
            txtValue.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }
    }
}
