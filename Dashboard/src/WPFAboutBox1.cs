using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Windows.Navigation;


namespace Dashboard
{
    public partial class WPFAboutBox1 : Window
    {
        #region Private Data Members
        private XmlDocument xmlDoc;
        private const string propertyNameTitle = "Title";
        private const string propertyNameDescription = "Description";
        private const string propertyNameProduct = "Product";
        private const string propertyNameCopyright = "Copyright";
        private const string propertyNameCompany = "Company";
        private const string xPathRoot = "ApplicationInfo/";
        private const string xPathTitle = "ApplicationInfo/Title";
        private const string xPathVersion = "ApplicationInfo/Version";
        private const string xPathDescription = "ApplicationInfo/Description";
        private const string xPathProduct = "ApplicationInfo/Product";
        private const string xPathCopyright = "ApplicationInfo/Copyright";
        private const string xPathCompany = "ApplicationInfo/Company";
        private const string xPathLink = "ApplicationInfo/Link";
        private const string xPathLinkUri = "ApplicationInfo/Link/@Uri";
        private const string xPathLicence = "ApplicationInfo/Licence";
        #endregion

        #region Constructor
        /// <summary>
        /// Protected, so outside code must pass a parent window through the overload below. That
        /// overload chains here, so InitializeComponent runs before Owner is set.
        /// </summary>
        protected WPFAboutBox1()
        {
            InitializeComponent();

            // Setup the version number of this assembly
            version.Content = Version;
        }
        public WPFAboutBox1(Window parent)
            : this()
        {
            // The XAML uses WindowStartupLocation CenterOwner, which needs Owner to centre the box
            // on the parent.
            Owner = parent;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Show the link in a Web browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Check to see if a URI is present.
            if (e.Uri != null && !String.IsNullOrEmpty(e.Uri.OriginalString))
            {
                // Starts the default handler for the link. AbsoluteUri throws for a relative URI,
                // so LinkUri must hold an absolute one.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the product title.
        /// </summary>
        /// <value>The product title.</value>
        /// <remarks>If the product title is not set, the file name of the assembly will be used.</remarks>
        public string ProductTitle
        {
            get
            {
                // Default the product name using the assembly file name
                string productTitle = CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);
                if (String.IsNullOrEmpty(productTitle))
                {
                    // CodeBase is a file URI and only its last segment is kept, so ".../App.exe"
                    // gives "App".
                    productTitle = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return productTitle;
            }
        }
        /// <summary>
        /// Gets the version of this assembly.
        /// </summary>
        /// <value>The version string returned by reflection.</value>
        public string Version
        {
            get
            {
                String version = String.Empty;
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                // The XML version is used only when reflection gives no version.
                if (v != null)
                {
                    version = v.ToString();
                }
                else
                {
                    version = GetLogicalResourceString(xPathVersion);
                }
                return version;
            }
        }
        /// <summary>
        /// Gets the description title.
        /// </summary>
        /// <value>The description title.</value>
        public string Description
        {
            get
            {
                return CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
            }
        }
        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <value>The product.</value>
        public string Product
        {
            get
            {
                return CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
            }
        }
        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <value>The copyright.</value>
        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }
        /// <summary>
        /// Company copyright notice.
        /// </summary>
        /// <value>The company.</value>
        public string Company
        {
            get
            {
                return CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }
        /// <summary>
        /// Licence text from the AboutBox.xaml resource file.
        /// If translation is necessary, this is the element you would update.
        /// </summary>
        public string LicenceText
        {
            get
            {
                return GetLogicalResourceString(xPathLicence);
            }
        }

        /// <summary>
        /// Link text from the AboutBox.xaml resource file.
        /// If translation is necessary, this is the element you would update.
        /// </summary>
        public string LinkText
        {
            get
            {
                return GetLogicalResourceString(xPathLink);
            }
        }

        /// <summary>
        /// Link URI from the AboutBox.xaml resource file.
        /// If translation is necessary, this is the element you would update.
        /// </summary>
        public string LinkUri
        {
            get
            {
                return GetLogicalResourceString(xPathLinkUri);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Calculate a property based on selective value from the AssemblyInfo.cs.
        /// </summary>
        /// <typeparam name="T">The assembly Title, Description etc.</typeparam>
        /// <param name="propertyName">Name of the property to find.</param>
        /// <param name="xpathQuery">The xpath query.</param>
        /// <returns>Property retrieved via reflection or from the embedded resource.</returns>
        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            string propertyValue = string.Empty;
            // Only attributes declared on this assembly count, with no inheritance, and only the
            // first one is read.
            object[] rawAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (rawAttributes.Length > 0)
            {
                T attribute = (T)(rawAttributes[0]);
                // The property is looked up by name on the attribute's runtime type. The name
                // constants must therefore match the attribute's property names, for example
                // "Title" on AssemblyTitleAttribute.
                PropertyInfo info = attribute.GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (info != null)
                {
                    propertyValue = info.GetValue(rawAttributes[0], null) as string;
                }
            }
            // Falls back to the XML only for an exactly empty value. A null result from the cast
            // above is returned as null.
            if (propertyValue == string.Empty)
            {
                propertyValue = GetLogicalResourceString(xpathQuery);
            }
            return propertyValue;
        }
        /// <summary>
        /// Gets the AboutBox's resource XML document.
        /// </summary>
        /// <value>The resource XML document.</value>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                // The document is cached once found. If the "aboutProvider" resource is missing,
                // it is looked up again on each access and every XML-backed string comes out
                // empty.
                if (xmlDoc == null)
                {
                    XmlDataProvider provider = TryFindResource("aboutProvider") as XmlDataProvider;
                    if (provider != null)
                    {
                        xmlDoc = provider.Document;
                    }
                }
                return xmlDoc;
            }
        }

        /// <summary>
        /// Gets the logical resource string from the Window.Resources -> aboutProvider.
        /// </summary>
        /// <param name="xpathQuery">The xpath query.</param>
        /// <returns>the string from the resource or an empty string</returns>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            string resource = string.Empty;
            XmlDocument xmlDoc = ResourceXmlDocument;
            if (xmlDoc != null)
            {
                XmlNode node = xmlDoc.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    // Attribute queries such as ".../@Uri" return an attribute node whose text is
                    // in Value. Elements use InnerText, the concatenated text of all descendants.
                    if (node is XmlAttribute)
                    {
                        resource = node.Value;
                    }
                    else
                    {
                        resource = node.InnerText;
                    }
                }
            }
            return resource;
        }
        #endregion

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }
    }
}
