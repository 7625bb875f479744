/*
 * Holds the settings of one visual expert (a name, a width and height, a feature id with a list of
 * integer parameters, and parallel lists of category names and colors) and moves them to and from
 * XML. ToXml writes each field as a child element, and Save wraps that fragment in a visualExpert
 * root and writes it to disk. Load checks that the file exists and dispatches on its extension;
 * for XML, LoadXmlProject parses the root through the XmlNode constructor and copies the result
 * into this instance. Colors travel as signed ARGB integers. Failures in Save, Load and the XML
 * constructor are rethrown as a plain Exception whose message names the file or XML involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;

namespace OblaTo.Project
{
    public class VisualExpert
    {
        #region Fields

        private string _name;
        private int _width;
        private int _height;
        private int _featureId;
        private List<int> _featureParameters;
        private List<string> _categoryNames;
        /// <summary>
        /// The two category lists are read by index: in the defaults and after ResetCategories,
        /// index 0 is "Null" with black and index 1 is "Category #1" with red. The XML constructor
        /// fills them from separate node lists, so nothing here makes their counts match.
        /// </summary>
        private List<Color> _categoryColors;

        #endregion

        #region Properties
        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }
        public int Width 
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height 
        {
            get { return _height; }
            set { _height = value; }
        }

        public int FeatureId
        {
            get { return _featureId; }
            set { _featureId = value; }
        }

        /// <summary>
        /// The getter hands out the stored list itself, so adding to or editing it through this
        /// property changes this expert directly.
        /// </summary>
        public List<int> FeatureParameters
        {
            get { return _featureParameters; }
            set { _featureParameters = value; }
        }

        public List<string> CategoryNames
        {
            get { return _categoryNames; }
            set { _categoryNames = value; }
        }

        public List<Color> CategoryColors
        {
            get { return _categoryColors; }
            set { _categoryColors = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Defaults: a 16 by 16 region, feature id 0 with parameters [1, 1], and the two default
        /// categories.
        /// </summary>
        public VisualExpert()
        {
            _name = "New Expert";
            _width = 16;
            _height = 16;
            _featureId = 0;
            _featureParameters = new List<int>();
            _featureParameters.Add(1);
            _featureParameters.Add(1);
            _categoryNames = new List<string>();
            _categoryNames.Add("Null");
            _categoryNames.Add("Category #1");
            _categoryColors = new List<Color>();
            _categoryColors.Add(Color.Black);
            _categoryColors.Add(Color.Red);
        }

        /// <summary>
        /// Builds an expert from a node whose children are the elements ToXml writes; names are
        /// matched exactly and case-sensitively.
        /// </summary>
        public VisualExpert(XmlNode xmlvisualExpertNode)
        {
            try
            {
                // SelectSingleNode returns null when the child is absent, so a missing Name,
                // Width, Height or FeatureId ends in a NullReferenceException, which the catch
                // below rewraps.
                _name = xmlvisualExpertNode.SelectSingleNode("Name").InnerText;

                // Int32.Parse throws on text that is not a whole number, for example "16.5", and
                // this also ends in the catch.
                _width = Int32.Parse(xmlvisualExpertNode.SelectSingleNode("Width").InnerText);
                _height = Int32.Parse(xmlvisualExpertNode.SelectSingleNode("Height").InnerText);
                _featureId = Int32.Parse(xmlvisualExpertNode.SelectSingleNode("FeatureId").InnerText);

                _featureParameters = new List<int>();
                // A missing FeatureParameters container just yields an empty node list and so an
                // empty parameter list, not an error.
                XmlNodeList nodeFeatureParameters = xmlvisualExpertNode.SelectNodes("FeatureParameters/FeatureParameter");
                foreach (XmlNode node in nodeFeatureParameters)
                {
                    _featureParameters.Add(Int32.Parse(node.InnerText) );
                }

                _categoryNames = new List<string>();
                XmlNodeList nodeCategoryNames = xmlvisualExpertNode.SelectNodes("CategoryNames/CategoryName");
                foreach (XmlNode node in nodeCategoryNames)
                {
                    _categoryNames.Add(node.InnerText);
                }

                _categoryColors = new List<Color>();
                XmlNodeList nodeCategoryColors = xmlvisualExpertNode.SelectNodes("CategoryColors/CategoryColor");
                foreach (XmlNode node in nodeCategoryColors)
                {
                    int colorArgb = 0;
                    // When the text is not an integer, TryParse leaves colorArgb at 0 and
                    // Color.FromArgb(0) gives fully transparent black with no error; "-65536"
                    // gives opaque red.
                    Int32.TryParse(node.InnerText, out colorArgb);
                    Color colorValue = Color.FromArgb(colorArgb);
                    _categoryColors.Add(colorValue);
                }
            }
            catch(Exception e)
            {
                // The new exception keeps the inner message but not its type, and appends the
                // whole node's XML to help locate the bad element.
                throw new Exception(e.Message + " Error occured while trying to deserialize the XML \r\n" + xmlvisualExpertNode.OuterXml );
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears and refills the existing lists instead of replacing them, so list references
        /// already taken from the properties see the reset.
        /// </summary>
        public void ResetCategories()
        {
            _categoryNames.Clear();
            _categoryNames.Add("Null");
            _categoryNames.Add("Category #1");
            _categoryColors.Clear();
            _categoryColors.Add(Color.Black);
            _categoryColors.Add(Color.Red);
        }

        /// <summary>
        /// Restores the constructor's 16 by 16 default size; name, feature settings and categories
        /// are untouched.
        /// </summary>
        public void ResetRegionOfInterest()
        {
            _width = 16;
            _height = 16;
        }

        /// <summary>
        /// Returns only the children of the visualExpert element, not the element itself; Save
        /// supplies the wrapper again. Setting InnerText escapes markup, so a name such as a&lt;b
        /// is written as a&amp;lt;b and reads back unchanged.
        /// </summary>
        public string ToXml()
        {
            XmlDocument xmlVisualExpert = new XmlDocument();
            XmlElement root = xmlVisualExpert.CreateElement("visualExpert");
            xmlVisualExpert.AppendChild(root);

            XmlElement elemName = xmlVisualExpert.CreateElement("Name");
            elemName.InnerText = _name;
            root.AppendChild(elemName);

            XmlElement elemWidth = xmlVisualExpert.CreateElement("Width");
            elemWidth.InnerText = _width.ToString();
            root.AppendChild(elemWidth);

            XmlElement elemHeight = xmlVisualExpert.CreateElement("Height");
            elemHeight.InnerText = _height.ToString();
            root.AppendChild(elemHeight);

            XmlElement elemFeatureId = xmlVisualExpert.CreateElement("FeatureId");
            elemFeatureId.InnerText = _featureId.ToString();
            root.AppendChild(elemFeatureId);

            XmlElement elemFeatureParameters = xmlVisualExpert.CreateElement("FeatureParameters");
            root.AppendChild(elemFeatureParameters);

            XmlElement elemFeatureParameter;
            foreach (int parameter in _featureParameters)
            {
                elemFeatureParameter = xmlVisualExpert.CreateElement("FeatureParameter");
                elemFeatureParameter.InnerText = parameter.ToString();
                elemFeatureParameters.AppendChild(elemFeatureParameter);
            }

            XmlElement elemCategoryNames = xmlVisualExpert.CreateElement("CategoryNames");
            root.AppendChild(elemCategoryNames);

            XmlElement elemCategoryName;
            foreach (string categoryName in _categoryNames)
            {
                elemCategoryName = xmlVisualExpert.CreateElement("CategoryName");
                elemCategoryName.InnerText = categoryName;
                elemCategoryNames.AppendChild(elemCategoryName);
            }

            XmlElement elemCategoryColors = xmlVisualExpert.CreateElement("CategoryColors");
            root.AppendChild(elemCategoryColors);

            XmlElement elemCategoryColor;
            foreach (Color categoryColor in _categoryColors)
            {
                elemCategoryColor = xmlVisualExpert.CreateElement("CategoryColor");
                // ToArgb packs alpha into the sign bit, so opaque colors are negative: Color.Black
                // becomes -16777216 and Color.Red -65536, which the XML constructor parses back to
                // the same ARGB value.
                elemCategoryColor.InnerText = categoryColor.ToArgb().ToString();
                elemCategoryColors.AppendChild(elemCategoryColor);
            }

            // ChildNodes[0] is the visualExpert element created above, the document's only child.
            return xmlVisualExpert.ChildNodes[0].InnerXml;
        }


        //Save the expert
        public void Save(string fileName)
        {
            try
            {
                // The full path gives a bare file name the current directory, so GetDirectoryName
                // never returns the empty string that CreateDirectory throws on.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                // File.Delete does nothing when the file does not exist, so a first save goes
                // through.
                File.Delete(fileName);
                
                XmlDocument xmlVisualExpert = new XmlDocument();
                XmlElement root = xmlVisualExpert.CreateElement("visualExpert");
                // Assigning InnerXml parses the fragment back into nodes under a fresh
                // visualExpert root, so the saved file has the root element LoadXmlProject
                // selects.
                root.InnerXml = ToXml();
                xmlVisualExpert.AppendChild(root);

                xmlVisualExpert.Save(fileName);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " Error occured while writing to " + fileName);
            }
        }

        //Load the expert
        public void Load(string fileName)
        {
            try
            {
                // Checked up front so a missing file is reported by name instead of by the XML
                // loader.
                if (!File.Exists(fileName))
                {
                    throw new FileNotFoundException("The file " + fileName + " could not be found.");
                }

                // Lower-casing makes ".XML" and ".Xml" match; a name without an extension gives an
                // empty string and falls to the unsupported-format branch.
                string lowFileExtension = Path.GetExtension(fileName).ToLower();
                if (lowFileExtension == ".csv")
                {
                    this.LoadCsvProject(fileName);
                }
                else if (lowFileExtension == ".xml")
                {
                    this.LoadXmlProject(fileName);
                }
                else
                {
                    string errorMessage = string.Format("'{0}' is an unsupported file format.", lowFileExtension);
                    throw new NotSupportedException(errorMessage);
                }
            }
            catch (Exception e)
            {
                // Every failure in the try, including the FileNotFoundException and
                // NotSupportedException thrown above, reaches the caller as a plain Exception with
                // the file name appended.
                throw new Exception(e.Message + " Error occured while reading from " + fileName);
            }
        }

        /// <summary>
        /// Replaces this expert's fields with those stored in an XML file written by Save.
        /// </summary>
        private void LoadXmlProject(string fileName)
        {
            XmlDocument projectDocument = new XmlDocument();
            projectDocument.Load(fileName);
            // The absolute path "/visualExpert" can match only the document element, so the loop
            // runs once when the root has that name and not at all otherwise, leaving this expert
            // unchanged without an error.
            XmlNodeList nodeVisualExpert = projectDocument.SelectNodes("/visualExpert");

            foreach(XmlNode visualExpertNode in nodeVisualExpert)
            {
                // All parsing happens in the temporary object first, so if the constructor throws,
                // none of this expert's fields has been assigned yet.
                VisualExpert visualExpert = new VisualExpert(visualExpertNode);
                
                _name = visualExpert.Name;
                _width = visualExpert.Width;
                _height = visualExpert.Height;
                _featureId = visualExpert.FeatureId;

                // Copies into new lists rather than taking the temporary's lists, so lists
                // previously handed out by the properties keep their old contents.
                _featureParameters = new List<int>();
                foreach (int featureParameter in visualExpert.FeatureParameters)
                {
                    _featureParameters.Add(featureParameter);
                }

                _categoryNames = new List<string>();
                foreach (string categoryName in visualExpert.CategoryNames)
                {
                    _categoryNames.Add(categoryName);
                }

                _categoryColors = new List<Color>();
                foreach (Color categoryColor in visualExpert.CategoryColors)
                {
                    _categoryColors.Add(categoryColor);
                }
            }
        }

        private void LoadCsvProject(string fileName)
        {
        }
        #endregion
    }
}
