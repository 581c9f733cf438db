/*
 * File node holding a name, name and content IDs, a category and the raw bytes, with an MD5
 * checksum recomputed on every assignment of the bytes; language ID and internal name live in
 * dial-defined info values. Clone produces a deep copy by serializing and deserializing through
 * BinaryFormatter. FileComparer treats files with the same ID as equal and hashes by checksum.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using StructureEnums;
using Dial.Security.Cryptography;

namespace Structure
{
    [Serializable]
    public class File : BasicObject, ICloneable
    {
        private string m_FileName;
        private int m_FileNameID;
        private int m_FileContentID;
        private byte[] m_BinaryContent;
        /// <summary>
        /// Null until BinaryContent or the internal Checksum setter assigns it, for example after
        /// the parameterless or file-name-only constructor.
        /// </summary>
        private string m_Checksum;
        private int m_FileCategory;

        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public object Clone()
        {
            object objectClone;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, this);
                // Rewinds the stream so Deserialize reads from the start of what was just written.
                memoryStream.Position = 0;
                objectClone = formatter.Deserialize(memoryStream);
                memoryStream.Close();
            }
            return objectClone;
        }

        public int FileCategory
        {
            get
            {
                return m_FileCategory;
            }
            set
            {
                m_FileCategory = value;
            }
        }

        public int LanguageID
        {
            get
            {
                // Falls back to 0 when no language is stored.
                return (int)GetDialDefinedInfoValue(InfoTypes.LanguageID, 0.0);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.LanguageID, value);
            }
        }

        public byte[] BinaryContent
        {
            get
            {
                return m_BinaryContent;
            }
            set
            {
                // Keeps Checksum in step with the bytes: the MD5 of the content, or an empty
                // string when the content is null.
                m_BinaryContent = value;

                if (m_BinaryContent != null)
                {
                    m_Checksum = MD5Hash.ComputeHash(m_BinaryContent);
                }
                else
                {
                    m_Checksum = string.Empty;
                }
            }
        }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        public int FileContentID
        {
            get
            {
                return m_FileContentID;
            }
            set
            {
                m_FileContentID = value;
            }
        }

        public string Checksum
        {
            get
            {
                return m_Checksum;
            }
            // The internal setter lets the assembly set a checksum without recomputing it from the
            // bytes.
            internal set
            {
                m_Checksum = value;
            }
        }

        public object VolatileTag { get; set; }

        public int FileNameID
        {
            get
            {
                return m_FileNameID;
            }
            set
            {
                m_FileNameID = value;
            }
        }

        public string InternalName
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.InternalName, string.Empty);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.InternalName, value);
            }
        }

        public File()
        {
            NodeType = (int)StructureEnums.Node.TreeNode.File;
        }

        public File(string fileName)
        {
            FileName = fileName;
            NodeType = (int)StructureEnums.Node.TreeNode.File;
        }

        /// <summary>
        /// Going through the BinaryContent property computes the checksum here too.
        /// </summary>
        public File(byte[] binaryContent)
        {
            BinaryContent = binaryContent;
            NodeType = (int)StructureEnums.Node.TreeNode.File;
        }

        public File(string fileName, byte[] binaryContent)
        {
            FileName = fileName;
            BinaryContent = binaryContent;
            NodeType = (int)StructureEnums.Node.TreeNode.File;
        }

        public File(int id, string fileName, byte[] binaryContent)
        {
            ID = id;
            FileName = fileName;
            BinaryContent = binaryContent;
            NodeType = (int)StructureEnums.Node.TreeNode.File;
        }
    }

    [Serializable]
    public class FileComparer : System.Collections.Generic.IEqualityComparer<File>
    {
        public bool Equals(File x, File y)
        {
            // Only IDs are compared; name, content and checksum play no part.
            return x.ID == y.ID;
        }

        public int GetHashCode(File file)
        {
            // A file whose Checksum is null makes this throw NullReferenceException.
            return file.Checksum.GetHashCode();
        }
    }
}
