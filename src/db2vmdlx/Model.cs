using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace IBM.Data.Tools.db2vmdlx
{
    /// <summary>A part of the project model; none given means the whole model.</summary>
    public class ProjectModelPart
    {
    }

    /// <summary>The project model: the routines whose source the package wrote to local files, each by its file.</summary>
    public class ProjectModel
    {
        private static readonly Dictionary<string, XmlNode> s_routinesByFile = new Dictionary<string, XmlNode>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The model reader of a part of the model.</summary>
        public static ProjectModel GetModel(ProjectModelPart part)
        {
            return new ProjectModel();
        }

        /// <summary>The routine whose source is the file given, null when the model has none.</summary>
        public XmlNode FindRoutine(string fileName)
        {
            XmlNode routine;
            lock (s_routinesByFile)
                return s_routinesByFile.TryGetValue(Path.GetFullPath(fileName), out routine) ? routine : null;
        }

        /// <summary>Records that a routine's source is the file given.</summary>
        public static void Add(string fileName, XmlNode routine)
        {
            lock (s_routinesByFile)
                s_routinesByFile[Path.GetFullPath(fileName)] = routine;
        }
    }
}
