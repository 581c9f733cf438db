/*
 * Reads attribute groups, their attributes, detail attributes and translations from an XML
 * document, then saves them into a target database through the DBA's lum search data access. Both
 * ImportXml overloads check the target file, load the document, build the group list with
 * ReadGroups and pass it to SaveGroups. For each ArticleAttributeGroup element, ReadGroups scans
 * the first ArticleAttributes element for attributes whose AttributeGroupId matches the group.
 * ReadAttributeDetails and ReadTranslations fill in the nested parts. _dba and _document are
 * replaced on every import, so one import must finish before another starts on the same instance.
 */
using Launch.DataStructure;
using Structure.LumSearchDataAccess.DataStructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Structure.LumSearchDataAccess.XmlImporter {
    public class LumSearchXmlImporter {
        public string SourceFile {
            get;
            set;
        }

        public string TargetFile {
            get;
            set;
        }

        /// <summary>
        /// Created per import for TargetFile; opened and closed only inside SaveGroups.
        /// </summary>
        private DBA _dba;
        private XmlDocument _document;

        /// <summary>
        /// Both files must exist before anything is read; either one missing throws
        /// FileNotFoundException.
        /// </summary>
        public void ImportXml() {
            if (!System.IO.File.Exists(SourceFile)) {
                throw new FileNotFoundException("Source file not found");
            }
            if (!System.IO.File.Exists(TargetFile)) {
                throw new FileNotFoundException("Target file not found");
            }
            _dba = new DBA(TargetFile);
            // A null XmlResolver stops loading from fetching external resources such as DTDs.
            _document = new XmlDocument { XmlResolver = null };
            _document.Load(SourceFile);
            var groups = ReadGroups();
            SaveGroups(groups);
        }

        /// <summary>
        /// Works like the file overload but parses the given string. Only TargetFile is checked,
        /// and malformed XML throws XmlException from InnerXml.
        /// </summary>
        public void ImportXml(string xmlContent) {
            if (!System.IO.File.Exists(TargetFile)) {
                throw new FileNotFoundException("Target file not found");
            }
            _dba = new DBA(TargetFile);
            _document = new XmlDocument { XmlResolver = null };
            _document.InnerXml = xmlContent;
            var groups = ReadGroups();
            SaveGroups(groups);
        }

        private List<AttributeGroup> ReadGroups() {
            // InnerText joins only text nodes, so a document of empty elements counts as empty
            // too. The null result is still passed on to SaveAttributeGroups.
            if (string.IsNullOrEmpty(_document.InnerText)) {
                return null;
            }
            var groups = new List<AttributeGroup>();
            // GetElementsByTagName searches the whole document, so groups at any depth are found,
            // in document order.
            foreach (XmlNode groupNode in _document.GetElementsByTagName("ArticleAttributeGroup")) {
                var group = new AttributeGroup();
                // Only the Id and ReplicationId attributes are read. A non-numeric Id throws
                // FormatException, and a missing one leaves Id at 0.
                foreach (XmlAttribute attribute in groupNode.Attributes) {
                    if (attribute.Name == "Id") {
                        group.Id = Convert.ToInt32(attribute.InnerText);
                    }
                    if (attribute.Name == "ReplicationId") {
                        group.ReplicationId = attribute.InnerText;
                    }
                }

                // Only direct children are checked; with several InternalName children, the last
                // one wins.
                foreach (XmlNode groupChildNode in groupNode.ChildNodes) {
                    if (groupChildNode.Name == "InternalName") {
                        group.GroupDisplayName = groupChildNode.InnerText;
                    }
                }
                // Attributes are matched by group Id, so a group with no Id attribute (Id 0)
                // collects every attribute whose AttributeGroupId is missing or 0.
                group.Attributes = ReadAttributes(group.Id);
                group.Translations = ReadTranslations(groupNode);
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// Rescans the whole ArticleAttributes list for each group, so the work grows with groups
        /// times attributes. If no ArticleAttributes element exists, the [0] indexer returns null
        /// and reading ChildNodes throws NullReferenceException.
        /// </summary>
        private List<ArticleAttribute> ReadAttributes(int groupId) {
            var articleAttributes = new List<ArticleAttribute>();
            foreach (XmlNode attributeNode in _document.GetElementsByTagName("ArticleAttributes")[0].ChildNodes) {
                // Details starts as an empty list, so an attribute without a Details child still
                // has a non-null list.
                var articleAttribute = new ArticleAttribute {
                    Type = GetAttributeType(attributeNode),
                    Details = new List<ArticleAttribute>()
                };
                // Stays 0 when the attribute has no AttributeGroupId child.
                var attributeGroupId = 0;
                foreach (XmlAttribute attribute in attributeNode.Attributes) {
                    switch (attribute.Name) {
                        case "Id":
                            articleAttribute.Id = Convert.ToInt32(attribute.InnerText);
                            break;
                        case "ReplicationId":
                            articleAttribute.ReplicationId = attribute.InnerText;
                            break;
                    }
                }
                foreach (XmlNode attributeChildNode in attributeNode.ChildNodes) {
                    switch (attributeChildNode.Name) {
                        case "AttributeGroupId":
                            attributeGroupId = Convert.ToInt32(attributeChildNode.InnerText);
                            break;
                        case "InternalName":
                            articleAttribute.LocalizedDisplayName = attributeChildNode.InnerText;
                            break;
                        case "Details":
                            // The attribute's Id is passed as the details' parent, so the
                            // attribute loop above must already have read Id.
                            articleAttribute.Details = ReadAttributeDetails(articleAttribute.Id, attributeChildNode);
                            break;
                        case "DataMiningKeywords":
                            articleAttribute.DataMiningKeywords = attributeChildNode.InnerText;
                            break;
                    }
                }
                // Top-level attributes get ParentId 0, and translations are read only for
                // attributes that matched the group.
                if (attributeGroupId == groupId) {
                    articleAttribute.ParentId = 0;
                    articleAttribute.Translations = ReadTranslations(attributeNode);
                    articleAttributes.Add(articleAttribute);
                }
            }
            return articleAttributes;
        }

        /// <summary>
        /// Each child of the Details node becomes one detail attribute whose ParentId is the owning
        /// attribute's Id. Details are not searched for further Details, so nesting stops at one
        /// level.
        /// </summary>
        private List<ArticleAttribute> ReadAttributeDetails(int parentId, XmlNode parentNode) {
            var attributes = new List<ArticleAttribute>();
            foreach (XmlNode detailNode in parentNode.ChildNodes) {
                // Details is left null here, unlike top-level attributes.
                var detailAttribute = new ArticleAttribute {
                    Type = GetAttributeType(detailNode)
                };
                foreach (XmlAttribute attribute in detailNode.Attributes) {
                    switch (attribute.Name) {
                        case "Id":
                            detailAttribute.Id = Convert.ToInt32(attribute.InnerText);
                            break;
                        case "ReplicationId":
                            detailAttribute.ReplicationId = attribute.InnerText;
                            break;
                    }
                }
                foreach (XmlNode detailChildNode in detailNode.ChildNodes) {
                    switch (detailChildNode.Name) {
                        case "InternalName":
                            detailAttribute.LocalizedDisplayName = detailChildNode.InnerText;
                            break;
                        case "DataMiningKeywords":
                            detailAttribute.DataMiningKeywords = detailChildNode.InnerText;
                            break;
                    }
                }
                detailAttribute.ParentId = parentId;
                detailAttribute.Translations = ReadTranslations(detailNode);
                attributes.Add(detailAttribute);
            }
            return attributes;
        }

        /// <summary>
        /// Collects (language id, text) pairs from every LocalizedNames child, converting each
        /// item's Locale with IsoToLangId. Example: Locale "de" with Text "Color" becomes (1031,
        /// "Color"), Locale "fr" becomes (0, text), and a missing Locale gives "" and so 0.
        /// </summary>
        private List<KeyValuePair<int, string>> ReadTranslations(XmlNode parentNode) {
            var translations = new List<KeyValuePair<int, string>>();
            foreach (XmlNode translationNode in parentNode.ChildNodes) {
                if (translationNode.Name != "LocalizedNames") {
                    continue;
                }
                foreach (XmlNode translationListItem in translationNode.ChildNodes) {
                    // With these empty defaults, an item lacking Locale or Text still adds a pair,
                    // with id 0 or empty text.
                    var locale = string.Empty;
                    var text = string.Empty;
                    foreach (XmlNode localizedNameNode in translationListItem.ChildNodes) {
                        switch (localizedNameNode.Name) {
                            case "Locale":
                                locale = localizedNameNode.InnerText;
                                break;
                            case "Text":
                                text = localizedNameNode.InnerText;
                                break;
                        }
                    }
                    var langId = LangIdConverter.IsoToLangId(locale);
                    var item = new KeyValuePair<int, string>(langId, text);
                    translations.Add(item);
                }
            }
            return translations;
        }

        /// <summary>
        /// The connection is open only for the save and is closed in finally even when
        /// SaveAttributeGroups throws; the exception still propagates.
        /// </summary>
        private void SaveGroups(List<AttributeGroup> groups) {
            try {
                _dba.OpenDBConnection();
                _dba.LumsearchDataAccess.SaveAttributeGroups(groups);
            } finally {
                _dba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Maps an element name to an attribute type. Numeric elements check a RangeBehaviour
        /// child: "Range" gives Range, "MultipleDiscrete" gives MultipleNumeric, and any other
        /// value or no such child gives Numeric. Unrecognised element names fall back to Tagged.
        /// </summary>
        private AttributeType GetAttributeType(XmlNode attributeXmlNode) {
            switch (attributeXmlNode.Name) {
                case "TextualArticleAttribute":
                    return AttributeType.String;
                case "TaggingArticleAttribute":
                    return AttributeType.Tagged;
                case "NumericArticleAttribute":
                    // The first RangeBehaviour child with a known value decides; one with an
                    // unknown value lets the scan continue over the remaining children.
                    foreach (XmlNode attributeNode in attributeXmlNode.ChildNodes) {
                        if (attributeNode.Name == "RangeBehaviour") {
                            switch (attributeNode.InnerText) {
                                case "Range":
                                    return AttributeType.Range;
                                case "MultipleDiscrete":
                                    return AttributeType.MultipleNumeric;
                            }
                        }
                    }
                    return AttributeType.Numeric;
            }
            return AttributeType.Tagged;
        }
    }
}
