using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.InteropServices;

using AlleLio.PTPolicy;

namespace AlleLio.GalraRo.Xml
{
	/// <summary>
	/// Base class for Xml handling within ProtectTools
	/// </summary>
	[ComVisible(false)]
	public class CXmlBase : CPTObject
	{
        #region Member Variables
				
		#region protected member variables
		protected string m_sNameSpacePrefix = "pt";

		/// <summary>
		/// m_xNameSpaceMgr - name space manager used by this object - configured from par
		/// </summary>
		protected XmlNamespaceManager m_xNameSpaceMgr;

		/// <summary>
		/// m_xDoc - This is the base XML document this object represents.  It is created
		/// from the LoadXml call in one of the constructors.
		/// </summary>
		protected XmlDocument m_xDoc;

		/// <summary>
		/// m_xSchemaSet - this is the schema set that will be used to validate the object.
		/// </summary>
		protected System.Xml.Schema.XmlSchemaSet m_xSchemaSet;

		/// <summary>
		/// m_settings - XML reader settings that will include the schema set used for
		/// validation and any eventhandlers.
		/// </summary>
		protected XmlReaderSettings m_settings;

		/// <summary>
		/// m_bValidationSuccessful - TRUE - validation was successful
		/// FALSE - validation failed.  Please refer to <c>m_eValidationException</c>
		/// </summary>
		protected bool m_bValidationSuccessful;

		/// <summary>
		/// m_sValidationError - Error message corresponding with <c>m_eValidationException</c>
		/// </summary>
		protected string m_sValidationError = "";

		/// <summary>
		/// m_eValidationException - T the ValidationCallback if an error or Warning
		/// occurred.
		/// </summary>
		protected ChpqXmlException m_eValidationException;

		/// <summary>
		/// m_severity - the current  <see cref="System.Xml.Schema.XmlValidationEventArgs">ValidationEventArgs.Severity</see>
		/// </summary>
		protected XmlSeverityType m_severity;

		/// <summary>
		/// bReportValidationWarnings - TRUE if validation warnings should be
		/// reported as errors - allows you to enforce a warning as an error.
		/// </summary>
		protected bool bReportValidationWarnings = true;

		/// <summary>
		/// bAllowXmlAttributes - TRUE if xml attributes should be allowed.
		/// If FALSE and an xml attribute is found the validation process will throw an error.
		/// </summary>
		protected bool bAllowXmlAttributes = true;

		/// <summary>
		/// bProcessIdentityConstraints - TRUE if the validator should ensure any identity
		/// constraints are honored.  <see cref="System.Xml.Schema.XmlValidationEventArgs"/>
		/// </summary>
		protected bool bProcessIdentityConstraints = true;

		/// <summary>
		/// bProcessInlineSchema - TRUE if an inline schema should be used to perform
		/// validation - an inline schema is one that is contained within
		/// the XML document being validated itself.
		/// </summary>
		protected bool bProcessInlineSchema = false;

		/// <summary>
		/// bProcessSchemaLocation - TRUE if the Schema location defined as part of the XML document
		/// itself should be used to validate the document.
		/// </summary>
		protected bool bProcessSchemaLocation = false;
		#endregion
		#endregion
		#region Public Properties
		/// <summary>
		/// NameSpacePrefix - Namespace prefix used within XmlNamespaceManager
		/// </summary>
		public string NameSpacePrefix
		{ 
			get
			{
				return m_sNameSpacePrefix;
			}
			set
			{
				// An empty prefix is ignored, because GetNamespaceMgr would give back no manager
				// for it. A null value is not blocked here.
				if (value != string.Empty)
				{
					m_sNameSpacePrefix = value;
					// The manager is rebuilt, because the prefix is bound inside it. Setting the
					// prefix before a document is loaded stores it, but GetNamespaceMgr returns
					// null until a document exists.
					m_xNameSpaceMgr = GetNamespaceMgr(value);
				}
			}
		}

		/// <summary>
		/// NameSpacePrefixWithColon - Namespace prefix used within XmlNamespaceManager
		/// </summary>
		public string NameSpacePrefixWithColon
		{ 
			get
			{
				// When the prefix is set this yields for example "pt:", which pt() puts in front
				// of unprefixed names.
				if (NameSpacePrefix != null)
				{
					return m_sNameSpacePrefix + ":";
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// NameSpaceMgr - XmlNamespaceManager used by this object.
		/// </summary>
		public XmlNamespaceManager NameSpaceMgr
		{
			get
			{
				return m_xNameSpaceMgr;
			}
		}

		/// <summary>
		/// <see cref="NameSpaceMgr"/>
		/// </summary>
		public XmlNamespaceManager NSMgr
		{
			get
			{
				return m_xNameSpaceMgr;
			}
		}

		/// <summary>
		/// ValidationError - message that was generated when
		/// <see cref="CXmlBase.Validate"> Validate</see> was called.  The
		/// message will contain <c>ChpqXmlException.Message = originalException.Message + ": " + ValidationError </c>
		/// </summary>
		[ComVisible(false)]
		public string ValidationError
		{
			get
			{
				return m_sValidationError;
			}
		}

		/// <summary>
		/// ValidationException - the exception that has will be returned
		/// from the <see cref="CXmlBase.Validate"> Validate</see>
		/// call if errors occurred.  Will always contain a message that
		/// basically = <c>ChpqXmlException.Message = originalException.Message + ": " + ValidationError </c>
		/// and the <c>ChpqXmlException.InnerException</c> will contain the original
		/// exception.
		/// </summary>
		[ComVisible(false)]
		public ChpqXmlException ValidationException
		{
			get
			{
				return m_eValidationException;
			}
		}

		/// <summary>
		/// Severity - The exception severity that was thrown by XmlSchemaValidator
		/// the last time the validation operation was performed.
		/// </summary>
		[ComVisible(false)]
		public XmlSeverityType Severity
		{
			get
			{
				return m_severity;
			}
		}

		/// <summary>
		/// Init - This function will initialize this object at construction
		/// time.
		/// </summary>
		[ComVisible(false)]
		protected void Init()
		{
			// setup validation infrastructure
			try
			{
				m_settings = new XmlReaderSettings();
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("settings = new XmlReaderSettings(); " + e.Message, e);
			}

			try
			{
				m_settings.ValidationType = ValidationType.Schema;
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("settings.ValidationType = ValidationType.Schema; " + e.Message, e);
			}

			try
			{
				// The callback is registered before any flags are set. With a handler attached,
				// schema errors reach ValidationCallback instead of being thrown from the reader.
				m_settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationCallback);
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationCallback); " + e.Message, e);
			}

			try
			{
				// Flags are cleared first, then rebuilt from the b* fields. If SetValidationFlags
				// fails, the reader is left with no flags rather than defaults.
				m_settings.ValidationFlags = XmlSchemaValidationFlags.None;
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None; " + e.Message, e);
			}

			try
			{
				SetValidationFlags();
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("SetValidationFlags(); " + e.Message, e);
			}

			// setup my XML beast.
			try
			{
				m_xDoc = new System.Xml.XmlDocument();
				// The working document never resolves external resources when loading.
				m_xDoc.XmlResolver = null;
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("m_xDoc = new XmlDocument(); " + e.Message, e);
			}

			// setup the schema validator
			try
			{
				m_xSchemaSet = new System.Xml.Schema.XmlSchemaSet();
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("xSchemaSet = new System.Xml.Schema.XmlSchemaSet(); " + e.Message, e);
			}
		}

		/// <summary>
		/// SetValidationFlags - set the bits in the <see cref="System.Xml.XmlReaderSettings.ValidationFlags"/> member according to any
		/// user-defined requirements from calle rprogrammer
		/// </summary>
		[ComVisible(false)]
		protected void SetValidationFlags()
		{
			// Rebuilt from the fields every time, so turning a setting off also clears its bit.
			// The defaults give ReportValidationWarnings, AllowXmlAttributes and
			// ProcessIdentityConstraints.
			XmlSchemaValidationFlags f = XmlSchemaValidationFlags.None;

			if (bReportValidationWarnings) f |= XmlSchemaValidationFlags.ReportValidationWarnings;
			if (bAllowXmlAttributes) f |= XmlSchemaValidationFlags.AllowXmlAttributes;
			if (bProcessIdentityConstraints) f |= XmlSchemaValidationFlags.ProcessIdentityConstraints;
			if (bProcessInlineSchema) f |= XmlSchemaValidationFlags.ProcessInlineSchema;
			if (bProcessSchemaLocation) f |= XmlSchemaValidationFlags.ProcessSchemaLocation;

			m_settings.ValidationFlags = f;
		}

		/// <summary>
		/// ReportValidationWarnings - This property indicates whether validation warnings are reported 
		/// during validation. When determining validity, the presence of validation warnings is ignored.
		/// </summary>
		[ComVisible(false)]
		public bool ReportValidationWarnings
		{
			get
			{
				return bReportValidationWarnings;
			}
		}

		/// <summary>
		/// AllowXmlAttributes - This (_param) determines whether to allow xml attributes to exist in the 
		/// XML document during the validation process
		/// </summary>
		[ComVisible(false)]
		public bool AllowXmlAttributes
		{
			get
			{
				return bAllowXmlAttributes;
			}
			set
			{
				bAllowXmlAttributes = value;
				// Every setter must call SetValidationFlags, because m_settings keeps only the
				// combined bit mask, not the fields.
				SetValidationFlags();
			}
		}

		/// <summary>
		/// ProcessIdentityConstraints - This (_param) determines whether to enforce Id identity
		/// constraints during the validation process
		/// </summary>
		[ComVisible(false)]
		public bool ProcessIdentityConstraints
		{
			get
			{
				return bProcessIdentityConstraints;
			}
			set
			{
				bProcessIdentityConstraints = value;
				SetValidationFlags();
			}
		}

		/// <summary>
		/// ProcessInlineSchema - This (_param) determines whether to process any inline xsd
		/// schema during validation.
		/// </summary>
		[ComVisible(false)]
		public bool ProcessInlineSchema
		{
			get
			{
				return bProcessInlineSchema;
			}
			set
			{
				bProcessInlineSchema = value;
				SetValidationFlags();
			}
		}

		/// <summary>
		/// ProcessSchemaLocation - This (_param) determines whether to process any
		/// xml schema that is referred to within this XML document.
		/// </summary>
		[ComVisible(false)]
		public bool ProcessSchemaLocation
		{
			get
			{
				return bProcessSchemaLocation;
			}
			set
			{
				bProcessSchemaLocation = value;
				SetValidationFlags();
			}
		}

        /// <summary>
		/// SetXmlDocument - This function sets the current XmlDocument object.
		/// </summary>
		/// <param name="xmlDoc">param:; Passed in XmlDocument</param>
		[ComVisible(false)]
		protected void SetXmlDocument(XmlDocument xmlDoc)
		{
			// The incoming document is copied by reparsing its OuterXml into a fresh instance, so
			// later changes by the caller do not reach m_xDoc. A null argument leaves m_xDoc null.
			m_xDoc = null;
			if (xmlDoc != null)
			{
				m_xDoc = new XmlDocument();
				// A null resolver stops DTDs and external entities from being fetched while
				// loading.
				m_xDoc.XmlResolver = null;
				if (xmlDoc.OuterXml != "")
				{
					m_xDoc.LoadXml(xmlDoc.OuterXml);
					// Order matters: Normalize must run before the namespace manager is built,
					// because the manager captures the root's NamespaceURI after the namespace is
					// put back.
					Normalize();
					m_xNameSpaceMgr = GetNamespaceMgr(NameSpacePrefix);
					// Results from earlier validation do not carry over to the new content.
					ResetValidationFlags();
				}
			}
		}

		/// <summary>
		/// ResetValidationFlags - This function resets the validation flags
		/// meant to be called prior to performing validation, should occur
		/// internal to this object.
		/// </summary>
		[ComVisible(false)]
		private void ResetValidationFlags()
		{
			m_bValidationSuccessful = false;
			m_eValidationException = null;
			m_severity = XmlSeverityType.Error;
			m_sValidationError = "";
		}

		/// <summary>
		/// ValidationSuccessful - flag indicating whether validation was 
		/// successful.  If it is not and you need details review the 
		/// <seealso cref="CXmlBase.Severity">Severity</seealso>
		/// <seealso cref="CXmlBase.ValidationError">ValidationError</seealso>
		///  and/or the <seealso cref="CXmlBase.ValidationException">ValidationException</seealso>
		/// member variables.  (Overrides
		/// <see cref="CXmlBase.ResetValidationFlags">ResetValidationSettings</see> call.
		/// </summary>
		[ComVisible(false)]
		public bool ValidationSuccessful
		{
			get
			{
				return m_bValidationSuccessful;
			}
		}
		#endregion
		#region Construction
		/// <summary>
		/// CXmlBase - generic constructor that sets up validation infrastructure
		/// but requires {set/add} of O/B.
		/// </summary>
		public CXmlBase()
		{
			Init();
		}

		/// <summary>
		/// CXmlBase - constructor that accepts an XML doc object and sets up validation infrastructure
		/// </summary>
		/// <param name="xmlDoc">Xml document to represent - if null and error is thrown</param>
		public CXmlBase(XmlDocument xmlDoc)
		{
			Init();

			// A null document is allowed and leaves m_xDoc as the empty document made by Init.
			// Validate then fails, because its OuterXml is empty.
			if (xmlDoc != null)
			{
				try
				{
					SetXmlDocument(xmlDoc);
				}
				catch (Exception e)
				{
					throw new ChpqXmlException("Bad XML data passed in CXmlBase(XmlDocument xmlDoc)", e);
				}
			}
		}

		/// <summary>
		/// CXmlBase - constructor that accepts an XmlReader object to load as a doc - 
		/// and sets up validation infrastructure
		/// </summary>
		/// <param name="xmlReader">XmlReader to load into internal XmlDocument - 
		/// if null and error is thrown</param>
		public CXmlBase(XmlReader xmlReader)
		{
			Init();
			if (xmlReader != null)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(xmlReader);
					SetXmlDocument(doc);
				}
				catch (Exception e)
				{
					throw new ChpqXmlException("Bad XML reader data passed in CXmlBase(XmlReader xmlReader)", e);
				}
			}
		}

		/// <summary>
		/// CXmlBase - constructor that accepts an Stream object to load as a doc - 
		/// and sets up validation infrastructure
		/// </summary>
		/// <param name="xmlStream">Stream to load into internal document - if null an
		/// error is thrown</param>
		public CXmlBase(Stream xmlStream)
		{
			Init();
			if (xmlStream != null)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(xmlStream);
					SetXmlDocument(doc);
				}
				catch(Exception e)
				{
					throw new ChpqXmlException("Bad XML reader data passed in CXmlBase(Stream xmlStream)", e);
				}
			}
		}

		/// <summary>
		/// CXmlBase - constructor that accepts an String object to load as a doc - 
		/// and sets up validation infrastructure
		/// </summary>
		/// <param name="xmlString">String to load into internal document - if null an
		/// error is thrown</param>
		public CXmlBase(string xmlString)
		{
			Init();
			// Null or empty text leaves the empty document from Init in place and does not throw.
			if (xmlString != null && xmlString != "")
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(xmlString);
					SetXmlDocument(doc);
				}
				catch(Exception e)
				{
					throw new ChpqXmlException("Bad XML reader data passed in CXmlBase(string xmlString)", e);
				}
			}
		}

		/// <summary>
		/// CXmlBase - constructor that accepts an TextReader object to load as a doc - 
		/// and sets up validation infrastructure
		/// </summary>
		/// <param name="xmlTextReader">TextReader to load into internal document - 
		/// if null an error is thrown</param>
		public CXmlBase(TextReader xmlTextReader)
		{
			Init();
			if (xmlTextReader != null)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(xmlTextReader);
					SetXmlDocument(doc);
				}
				catch(Exception e)
				{
					throw new ChpqXmlException("Bad XML reader data passed in CXmlBase(TextReader xmlTextReader)", e);
				}
			}
		}
		#endregion
		#region Destructor
		/// <summary>
		/// Document - XmlDocument this object represents
		/// </summary>
		[ComVisible(false)]
		public XmlDocument Document
		{
			get
			{
				return m_xDoc;
			}
			set
			{
				try
				{
					// Setting null makes m_xDoc null, unlike the constructors, which leave the
					// empty document from Init.
					SetXmlDocument(value);
				}
				catch (Exception e)
				{
					throw new ChpqXmlException("Bad XML data passed in CXmlBase(XmlDocument xmlDoc)", e);
				}
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// AddSchema - This function adds and xsd schema that will be used to 
		/// enforce XMLSchema validation against the xml data
		/// object represents.  The schema can be associated with any XmlSource, and
		/// by default is associated with an XmlDocument node.  The schema needs to be
		/// `attached` to the XmlDocument node type to perform the validation.
		/// </summary>
		/// <param name="xsd">param:; This XmlDocument represents the schema that will be 
		/// used to validate the internal XmlDocument passed in in any given constructor</param>
		[ComVisible(false)]
		public virtual void AddSchema(XmlDocument xsd)
		{
			string ns = "";

			try
			{
				// Any failure reading targetNamespace, such as no root element or no such
				// attribute, is treated as empty and rejected below. Every schema therefore has to
				// declare a target namespace.
				ns = xsd.DocumentElement.Attributes["targetNamespace"].Value;
			}
			catch (Exception)
			{
				ns = "";
			}
			if (ns == "")
			{
				throw new ChpqXmlException("targetNamespace attribute must be set in all schema passed for validation!!!");
			} 

			XmlNodeReader nr = new XmlNodeReader(xsd);
			try
			{
				// Schemas are only added here. Compiling is put off to Validate, so a schema that
				// conflicts is found there, not here.
				m_xSchemaSet.Add(ns, nr);
			}
			catch (Exception e)
			{
				throw new ChpqXmlException("Error adding XML schema to CXmlBase object", e);
			}
			// The reader is not closed if Add throws. The ChpqXmlException is raised first.
			nr.Close();
		}

		/// <summary>
		/// AddSchema - This function adds and xsd schema that will be used to 
		/// enforce XMLSchema validation against the xml data
		/// object represents.  The schema can be associated with any XmlSource, and
		/// by default is associated with an XmlDocument node.  The schema needs to be
		/// `attached` to the XmlDocument node type to perform the validation.  This
		/// is the form that accepts an XmlReader that reads the <paramref name="xsdReader"/>.
		/// </summary>
		/// <param name="xsdReader">param:; This XmlReader reads XML formated data that 
		/// represents the schema that will be used to validate the internal 
		/// XmlDocument passed in in any given constructor</param>
		[ComVisible(false)]
		public virtual void AddSchema(XmlReader xsdReader)
		{
			try
			{

				XmlDocument xsd = new XmlDocument();
				xsd.XmlResolver = null;
				xsd.Load(xsdReader);
				AddSchema(xsd);
			}
			catch (Exception e)
			{
				// Load errors and the missing-namespace error from the XmlDocument overload are
				// wrapped again here, so callers see a nested ChpqXmlException.
				throw new ChpqXmlException(e);
			}
		}

		/// <summary>
		/// AddSchema - This function adds and xsd schema that will be used to 
		/// enforce XMLSchema validation against the xml data
		/// object represents.  The schema can be associated with any XmlSource, and
		/// by default is associated with an XmlDocument node.  The schema needs to be
		/// `attached` to the XmlDocument node type to perform the validation.  This
		/// is the form that accepts a Stream.
		/// </summary>
		/// <param name="xsdStream">param:; This Stream contains XML formated data that 
		/// represents the schema that will be used to validate the internal 
		/// XmlDocument passed in in any given constructor</param>
		[ComVisible(false)]
		public virtual void AddSchema(Stream xsdStream)
		{
			try
			{

				XmlDocument xsd = new XmlDocument();
				xsd.XmlResolver = null;
				xsd.Load(xsdStream);
				AddSchema(xsd);
			}
			catch (Exception e)
			{
				throw new ChpqXmlException(e);
			}
		}

		/// <summary>
		/// AddSchema - This function adds and xsd schema that will be used to 
		/// enforce XMLSchema validation against the xml data
		/// object represents.  The schema can be associated with any XmlSource, and
		/// by default is associated with an XmlDocument node.  The schema needs to be
		/// `attached` to the XmlDocument node type to perform the validation.  This
		/// is the form that accepts an String.
		/// </summary>
		/// <param name="xsdString">param:; This string contains XML formated data that 
		/// represents the schema that will be used to validate the internal 
		/// XmlDocument passed in in any given constructor</param>
		[ComVisible(false)]
		public virtual void AddSchema(string xsdString)
		{
			try
			{

				XmlDocument xsd = new XmlDocument();
				xsd.XmlResolver = null;
				xsd.LoadXml(xsdString);
				AddSchema(xsd);
			}
			catch (Exception e)
			{
				throw new ChpqXmlException(e);
			}
		}

		/// <summary>
		/// AddSchema - This function adds and xsd schema that will be used to 
		/// enforce XMLSchema validation against the xml data
		/// object represents.  The schema can be associated with any XmlSource, and
		/// by default is associated with an XmlDocument node.  The schema needs to be
		/// `attached` to the XmlDocument node type to perform the validation.  This
		/// is the form that accepts a TextReader.
		/// </summary>
		/// <param name="xsdReader">param:; This TextReader contains XML formated data that 
		/// represents the schema that will be used to validate the internal 
		/// XmlDocument passed in in any given constructor</param>
		[ComVisible(false)]
		public virtual void AddSchema(TextReader xsdReader)
		{
			try
			{

				XmlDocument xsd = new XmlDocument();
				xsd.XmlResolver = null;
				xsd.Load(xsdReader);
				AddSchema(xsd);
			}
			catch (Exception e)
			{
				throw new ChpqXmlException(e);
			}
		}

		/// <summary>
		/// Validate - This function performs the validation against the passed in
		/// internal XmlDocument using the XmlSchema(s) that were added prior to 
		/// calling this function.  The <see cref="System.Xml.Schema.XmlReaderSettings"/> --> Set* are provided to configure how
		/// and what you would like validated and are covered below.  There are a set
		/// of Member Variables that provide the results of this call and are as follows:
		/// <list type="bullet">
		///   <item><see cref="CXmlBase.ValidationSuccessful"> bValidationSuccess</see>
		///     - This flag is set to TRUE or FALSE to indicate success or failure</item>
		///   <item><see cref="CXmlBase.Severity">Severity</see>
		///     - This enumerated value corresponds to the XmlSchemaValidator error
		///     <see cref="System.Xml.Schema.XmlSeverityType">severity</see> type 
		///     for the last run validation iteration</item>
		///   <item><see cref="CXmlBase.ValidationException">ValidationException</see> - This 
		///     exception <i>MAY</i> be null DEPENDING on how you configure the 
		///     validation process and could have errors or warnings!!!!</item>
		///   <item><see cref="CXmlBase.ValidationError"> ValidationError</see> - This
		///     message parameter will only be set if the validation process
		///     throws an exception.  Again, this exception <b><i>MAY BE NULL</i></b>.
		///     This is the message that is part of the <see cref="CXmlBase.ValidationException">ValidationException</see>.</item>
		/// </list>
		/// </summary>
		/// <returns>bool true if validation was successful.  You can also check 
		/// <c><see cref="CXmlBase.ValidationSuccessful">ValidationSuccessful</see></c> 
		/// member flag property after calling the 
		/// <see cref="CXmlBase.Validate"> Validate()</see> method.  False if validation 
		/// was not successful.</returns>
		[ComVisible(false)]
		public virtual bool Validate()
		{
			bool bValidate = true;
			// Get the ValidateXML Global policy from PTPolicy

			CPTPolicy policy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
			if (policy == null)
			{
				bValidate = true;
			}
			else
			{
				bValidate = policy.ValidateXML;
			}

			// When policy turns validation off, the call reports success with Warning severity and
			// no checks at all, even if no document or schema is set.
			if (!bValidate)
			{
				ResetValidationFlags();
				this.m_bValidationSuccessful = true;
				this.m_sValidationError = string.Empty;
				this.m_eValidationException = null;
				this.m_severity = XmlSeverityType.Warning;
			}

			else
			{
				if (m_xDoc == null)
				{
					throw new ChpqXmlException("Must set valid XML data into the class instance before you can Validate()");
				}

				if (m_xDoc.OuterXml == "")
				{
					throw new ChpqXmlException("Must set valid XML data into the class instance before you can Validate(). An empty XML document is invalid");
				}

				if (m_xSchemaSet == null)
				{
					throw new ChpqXmlException("Must set valid XML schema data into the class instance before you can Validate()");
				}

				if (m_xSchemaSet.Count <= 0)
				{
					throw new ChpqXmlException("Must add valid XML schema data into the class instance before you can Validate()");
				}

				if (m_xSchemaSet != null)
				{
					// A shallow copy is taken before compiling. If Compile throws, the set is
					// replaced with the uncompiled copy and validation goes ahead anyway, so
					// compile errors are never reported to the caller.
					XmlSchemaSet smpSchemaSet = new XmlSchemaSet(m_xSchemaSet.NameTable);
					foreach (XmlSchema schema in m_xSchemaSet.Schemas())
					{
						smpSchemaSet.Add(schema);
					}

					try
					{
						if (!m_xSchemaSet.IsCompiled)
						{
							m_xSchemaSet.Compile();
						}
					}
					catch (System.ArgumentOutOfRangeException)
					{
						m_xSchemaSet = smpSchemaSet;
					}
					catch (System.Exception)
					{
						m_xSchemaSet = smpSchemaSet;
					}
				}

				// Reader settings hold the schema set by reference. Schemas added after this point
				// reach the next Validate through this same assignment.
				m_settings.Schemas = m_xSchemaSet;

				StringReader sreader = null;
				XmlReader xreader = null;
				XmlDocument Doc = new XmlDocument();
				// The document is validated by reparsing its serialized text through a validating
				// reader. The parsed result Doc is thrown away, so m_xDoc is never changed by
				// validation.
				sreader = new StringReader(m_xDoc.OuterXml);
				xreader = XmlReader.Create(sreader, m_settings);
				try
				{
					// Success is set before loading so the callback can tell the first problem
					// from later ones. Any problem it reports sets this back to false.
					m_bValidationSuccessful = true;
					Doc.Load(xreader);
				}
				catch (Exception)
				{
					m_bValidationSuccessful = false;
					m_sValidationError = "Validation error: Mal-formed XML provided.";
					m_eValidationException = new ChpqXmlException(m_sValidationError);
					m_severity = XmlSeverityType.Error;
				}
				finally
				{
					if (xreader != null) xreader.Close();
					xreader = null;
					if (sreader != null) sreader.Close();
					sreader = null;
				}
			}

			return (m_bValidationSuccessful);
		}

		/// <summary>
		/// ValidationCallback - This function is the client eventhandler that is used
		/// by the validation process to allow an opportunity to set/parse parameters
		/// that describe the validation being performed so that the resuts, (i.e.
		/// bValidationSuccess, eValidationException, and/or severity) can be set
		/// appropriately.
		/// </summary>
		/// <param name="sender">param:; Who called this handler</param>
		/// <param name="args">param:; The validation args used to set the results</param>
		[ComVisible(false)]
		protected void ValidationCallback(object sender, ValidationEventArgs args)
		{
			// no need to overwrite previous unless we are still successful
			if (m_bValidationSuccessful)
			{
				switch (args.Severity)
				{
					case XmlSeverityType.Error:
						m_bValidationSuccessful = false;
						break;

					case XmlSeverityType.Warning:
						if (bReportValidationWarnings)
						{
							// simply report it as an error if you so desire
							m_severity = XmlSeverityType.Error;
							m_bValidationSuccessful = false;
						}
						break;

					default:
						m_bValidationSuccessful = false;
						break;
				}
				m_sValidationError = "Validation error: " + args.Message;
				m_eValidationException = new ChpqXmlException(args.Message, args.Exception);
				m_severity = args.Severity;
				// Whatever the severity, the flag ends false here. So any warning fails
				// validation, even with bReportValidationWarnings off, and the severity set just
				// above for warnings is overwritten by args.Severity.
				m_bValidationSuccessful = false;
			}
		}

		/// <summary>
		/// SetRootNamespaceAndReload - This function sets the namespace attribute of the 
		/// document type to <i><b><c>schemas-hp-com.ProtectTools.PluginTemplate</c></b></i>
		/// </summary>
		/// <returns>bool - True if document type was set, false otherwise - 
		/// by default this function will set the OuterXml via a LoadXml call</returns>
		public bool SetRootNamespaceAndReload()
		{
			bool bRet = false;
			if (m_xDoc != null)
			{
				if (m_xDoc.OuterXml != "")
				{
					// XmlDocument.NamespaceURI is always empty for the document node itself, so
					// this branch runs on every call with a non-empty document.
					if (m_xDoc.NamespaceURI == "")
					{
						// The xmlns attribute is added by hand and then the whole document is
						// reparsed from OuterXml. Without the reload, existing elements keep their
						// old empty NamespaceURI and prefixed XPath lookups would not match them.
						XmlAttribute a = m_xDoc.CreateAttribute("xmlns");
						a.Value = @"schemas-hp-com.ProtectTools.PluginTemplate";
						m_xDoc.DocumentElement.Attributes.Append(a);
						m_xDoc.LoadXml(m_xDoc.OuterXml);
					}
					// True means the document is non-empty, whether or not an attribute was added.
					bRet = true;
				}
				else
				{
					bRet = false;
				}
			}
			else
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Normalize - This function removes the explicit <i><b><c>schemas-hp-com.ProtectTools.PluginTemplate</c></b></i>
		/// namespace (xmlns) declarations from the document, reloads it and then sets the
		/// root namespace again.
		/// </summary>
		/// <returns>True if work was done to Document - false otherwise</returns>
		[ComVisible(false)]
		public bool Normalize()
		{
			// Explicit default-namespace declarations are removed textually before reload, so the
			// namespace is put back by SetRootNamespaceAndReload. This matches only that exact
			// spelling, with a single space and double quotes.
			string s = m_xDoc.OuterXml.Replace(" xmlns=\"schemas-hp-com.ProtectTools.PluginTemplate\"", "");
			m_xDoc.LoadXml(s);
			return SetRootNamespaceAndReload();
		}

		/// <summary>
		/// GetNamespaceManager - This function returns the XmlNamespaceManager object
		/// that represnts this object namespace for itself and its children elements.
		/// </summary>
		/// <param name="sNamespacePrefix">Prefix to assign to the document NamespaceURI</param>
		/// <returns>XmlNamespaceManager - configured to the document type</returns>
		public XmlNamespaceManager GetNamespaceMgr(string sNamespacePrefix)
		{
			XmlNamespaceManager xNSMgr = null;
			// It returns null when there is no document, no root element, or a null or empty
			// prefix. Callers passing NSMgr to SelectSingleNode will then fail on any prefixed
			// XPath.
			if (m_xDoc != null)
			{
				if (m_xDoc.DocumentElement != null)
				{
					if (sNamespacePrefix != null)
					{
						if (sNamespacePrefix != string.Empty)
						{
							xNSMgr = new XmlNamespaceManager(m_xDoc.NameTable);
							// The same URI is bound both to the prefix and to the empty prefix, so
							// "pt:Name" and an unprefixed name resolve alike through this manager.
							// If the root has no namespace, the prefix maps to the empty URI.
							xNSMgr.AddNamespace(sNamespacePrefix, m_xDoc.DocumentElement.NamespaceURI);
							xNSMgr.AddNamespace(string.Empty, m_xDoc.DocumentElement.NamespaceURI);
						}
					}
				}
			}

			return xNSMgr;
		}

		/// <summary>
		/// InsertDefaultNameSpacePrefix - default for single pass selects do not include the name space 
		/// for use in the XmlDocument.XmlNamespaceManager parameters, insert it into the xpath and return
		/// it.
		/// </summary>
		/// <param name="sXpath">XPath for parsing a node etc.</param>
		/// <returns>The XPath with the namespace prefix...</returns>
		public string InsertDefaultNameSpacePrefix(string sXpath)
		{
			string xPath = null;

			// A null XPath gives back null rather than throwing.
			if (sXpath != null)
			{
				// Only the exact string "//" gets the prefix inserted after the slashes, giving
				// "//pt:". Any other path, including "//Foo", has the prefix put at position 0, so
				// callers add "//" themselves outside pt().
				if (sXpath == "//")
				{
					xPath = sXpath.Insert(2, this.NameSpacePrefixWithColon);
				}
				else
				{
					xPath = sXpath.Insert(0, this.NameSpacePrefixWithColon);
				}
			}
			return xPath;
		}

		/// <summary>
		/// For short hand use, returns the name space prefix inserted into an
		/// unnamespaced xpath
		/// </summary>
		/// <param name="sXPath">xpath to use</param>
		/// <returns>The inserted prefix xpath</returns>
		public string pt(string sXPath)
		{
			return InsertDefaultNameSpacePrefix(sXPath);
		}
		/// <summary>
		/// DefaultNamespace - Returns the default namespace for the document, will be
		/// different if it is added programmatically with XMLDocument::LoadXml(string s)...
		/// </summary>
		public string DefaultNamespace
		{
			get
			{
				string s = string.Empty;
				if (m_xDoc != null)
				{
					if (m_xDoc.DocumentElement != null)
					{
						// The namespaced lookup is tried first. The plain attribute name is the
						// fallback for a declaration added programmatically, as
						// SetRootNamespaceAndReload does.
						s = m_xDoc.DocumentElement.GetAttribute("xmlns", m_xDoc.DocumentElement.NamespaceURI);
						if (s == string.Empty)
						{
							s = m_xDoc.DocumentElement.GetAttribute("xmlns");
						}
					}
				}
				return s;
			}		
		}

		/// <summary>
		/// SetXmlDeclaration - This function simply ensures that the document has an
		/// xml declaration, check etc....
		/// </summary>
		public void SetXmlDeclaration()
		{
			if (m_xDoc != null)
			{
				// store the root in temp
				XmlNode prev = m_xDoc.DocumentElement;

				// create our declaration
				XmlDeclaration d = m_xDoc.CreateXmlDeclaration("1.0", "utf-8", null);

				// if the current root is not null...
				if (m_xDoc.DocumentElement != null)
				{
					// An existing declaration at the start of the document is replaced rather
					// than added to, so repeated calls leave a single declaration.
					XmlNode n = m_xDoc.FirstChild;
					if (n != null && n.NodeType == XmlNodeType.XmlDeclaration)
					{
						m_xDoc.ReplaceChild(d, n);
					}
					else
					{
						m_xDoc.InsertBefore(d, n);
					}
				}
				else
				{
					m_xDoc.AppendChild(d);
				}
				// Reparsing keeps OuterXml and the in-memory tree consistent after the prolog
				// changes.
				m_xDoc.LoadXml(m_xDoc.OuterXml);
			}
		}

		/// <summary>
		/// SelectSystemPolicyNode - This function returns the System policy node for this
		/// object - there should only be one node per document...
		/// </summary>
		/// <returns>XmlDocument.SelectSingleNode</returns>
		public XmlNode SelectSystemPolicyNode()
		{
			XmlNode n = m_xDoc.SelectSingleNode("//" + pt(enNodes.SystemPolicy.ToString()), this.NSMgr);
			return n;
		}

		/// <summary>
		/// AddUserToUserPolicy - This function creates a user node in a test (or future) definition
		/// document if it doesn't exist for the user again by testing for <paramref name="sSid"/>.
		/// </summary>
		/// <param name="sNTDomain">Domain the user belongs to</param>
		/// <param name="sName">User name</param>
		/// <param name="sSid">Security ID of the user to store (primary index)</param>
		/// <param name="sFullName">Full Name of the user</param>
		/// <returns>XmlNode = Test (for adding tokens for example) Definition</returns>
		public XmlNode AddUserToUserPolicy(
			string sNTDomain,
			string sName,
			string sSid,
			string sFullName)
		{
			XmlNode nTestDefinition = null;
			// The SID is put directly inside double quotes in the XPath. A SID holding a double
			// quote breaks the expression.
			XmlNode nUser = m_xDoc.SelectSingleNode("//" + pt(enNodes.UserID.ToString()) + "[" + pt(enNodes.SID.ToString()) + "=\"" + sSid + "\"]", this.NSMgr);

			// if no user exists then...
			if (nUser == null)
			{
				XmlNode nUserPolicy = m_xDoc.SelectSingleNode("//" + pt(enNodes.UserPolicy.ToString()), this.NSMgr);
				if (nUserPolicy == null)
				{
					// create it
					XmlNode n = SelectSystemPolicyNode();
					// Elements are created in the template namespace so the prefixed lookups
					// through NSMgr find them afterwards.
					nUserPolicy = m_xDoc.CreateElement(enNodes.UserPolicy.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
					n.AppendChild(nUserPolicy);
				}

				// add the test defintion to the user policy
				nTestDefinition = m_xDoc.CreateElement(enNodes.User.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				nUserPolicy.AppendChild(nTestDefinition);

				// add a user to the test definition
				nUser = m_xDoc.CreateElement(enNodes.UserID.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				nTestDefinition.AppendChild(nUser);

				// add sid to user
				XmlElement eSid = m_xDoc.CreateElement(enNodes.SID.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				nUser.AppendChild(eSid);
				eSid.InnerText = sSid;

				// add name to user
				XmlElement eName = m_xDoc.CreateElement(enNodes.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				nUser.AppendChild(eName);
				eName.InnerText = sName;

				// add NT domain to user
				XmlElement eNTDomain = m_xDoc.CreateElement(enNodes.NTDomain.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				nUser.AppendChild(eNTDomain);
				eNTDomain.InnerText = sNTDomain;

				// add full name to user
				XmlElement eFullName = m_xDoc.CreateElement(enNodes.FullName.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				nUser.AppendChild(eFullName);
				eFullName.InnerText = sFullName;
			}
			return nTestDefinition;
		}

		/// <summary>
		/// AddTokenToUser - This function adds token information to the testdefinition
		/// xml document.  Searches for a user in the Document Element by <paramref name="sSid"/>
		/// adds token stuff based on user.
		/// </summary>
		/// <param name="sSid">account SID to search on as the primary index of this document</param>
		/// <param name="sTokenName">Token to add to the user SID</param>
		/// <param name="bConfigured">bool true if configured, false otherwise</param>
		/// <returns>int - always 0</returns>
		public int AddTokenToUser(string sSid, string sTokenName, bool bConfigured)
		{
			int i = 0;
			XmlNode nUser = m_xDoc.SelectSingleNode("//" + pt(enNodes.UserID.ToString()) + "[" + pt(enNodes.SID.ToString()) + "=\"" + sSid + "\"]", this.NSMgr);
			if (nUser != null)
			{
				// The parent of UserID is the User element built in AddUserToUserPolicy, which is
				// where Tokens lives.
				XmlNode nTestDefinition = nUser.ParentNode;
				XmlNode nTokens = nTestDefinition.SelectSingleNode(pt(enNodes.Tokens.ToString()), this.NSMgr);
				if (nTokens == null)
				{
					nTokens = m_xDoc.CreateElement(enNodes.Tokens.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
					nTestDefinition.AppendChild(nTokens);
				}

				// A token is matched by the text of its Name child, so calling again with the same
				// name updates its State rather than adding a duplicate.
				XmlNode nToken = nTokens.SelectSingleNode(pt(enNodes.Token.ToString()) + "[" + pt(enNodes.Name.ToString()) + "=\"" + sTokenName + "\"]", this.NSMgr);
				if (nToken == null)
				{
					nToken = m_xDoc.CreateElement("Token", "schemas-hp-com.ProtectTools.PluginTemplate");
					nTokens.AppendChild(nToken);
				}

				XmlNode nTokenName = nToken.SelectSingleNode(pt(enNodes.Name.ToString()), this.NSMgr);
				if (nTokenName == null)
				{
					nTokenName = m_xDoc.CreateElement(enNodes.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
					nToken.AppendChild(nTokenName);
				}
				nTokenName.InnerText = sTokenName;

				XmlNode nConfigured = nToken.SelectSingleNode(pt(enNodes.State.ToString()), this.NSMgr);
				if (nConfigured == null)
				{
					nConfigured = m_xDoc.CreateElement(enNodes.State.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
					nToken.AppendChild(nConfigured);
				}

				if (bConfigured)
				{
					nConfigured.InnerText = enTokenStateValue.Configured.ToString();
				}
				else
				{
					nConfigured.InnerText = enTokenStateValue.NotConfigured.ToString();
				}
			}
			// This always returns 0, even when no user with that SID exists and nothing is
			// changed.
			return i;
		}

		/// <summary>
		/// AddToken - This function adds a token with the token <paramref name="sTokenName"/>
		/// to the test (definition node) for a user if it doesn't already exist. The token
		/// is added be assigning state as well.
		/// </summary>
		/// <param name="xmlParentNode">XML node to assign the user definition</param>
		/// <param name="sTokenName">Name of the token to add</param>
		/// <param name="eTokenState">Token State enum value</param>
		public void AddToken(
			XmlNode xmlParentNode,
			string sTokenName,
			enTokenStateValue eTokenState)
		{
			XmlNode nTokenDefinition = AddTokenNameNode(xmlParentNode, sTokenName);
			if (nTokenDefinition != null)
			{
				// name
				XmlNode nName = nTokenDefinition.SelectSingleNode(pt(enNodes.Name.ToString()), this.NSMgr);
				if (nName == null)
				{
					nName = m_xDoc.CreateElement(enNodes.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
					nTokenDefinition.AppendChild(nName);
				}

				if (nName != null)
				{
					nName.InnerText = sTokenName;
				}

				// configured
				XmlNode nState = nTokenDefinition.SelectSingleNode(pt(enNodes.State.ToString()), this.NSMgr);
				if (nState == null)
				{
					nState = m_xDoc.CreateElement(enNodes.State.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
					nTokenDefinition.AppendChild(nState);
				}

				if (nState != null)
				{
					nState.InnerText = eTokenState.ToString();
				}
			}
		}

		/// <summary>
		/// AddTokenNameNode - This function adds a token name node to the user test definition
		/// </summary>
		/// <param name="xmlParentNode">XML node to assign the user definition</param>
		/// <param name="sTokenName">Name of the token to add</param>
		/// <returns>XmlNode Token Name definition</returns>
		public XmlNode AddTokenNameNode(
			XmlNode xmlParentNode,
			string sTokenName)
		{
			// GetToken searches below xmlParentNode only, so a token of the same name under
			// another parent is not reused.
			XmlNode nTokenDefinition = GetToken(xmlParentNode, sTokenName);
			if (nTokenDefinition == null)
			{			
				nTokenDefinition = m_xDoc.CreateElement(enNodes.Token.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
				xmlParentNode.AppendChild(nTokenDefinition);
			}
			
			return nTokenDefinition;
		}

		/// <summary>
		/// GetToken - This calls SelectSingleNode to get a named token.
		/// </summary>
		/// <param name="xmlParentNode">XmlNode parent to search in</param>
		/// <param name="sTokenName">Name of token - token only!</param>
		/// <returns>XmlNode - Single token or null if not found</returns>
		public XmlNode GetToken(XmlNode xmlParentNode, string sTokenName)
		{
			XmlNode myXmlParentNode = xmlParentNode;
			XmlNode nTokenDefinition;

			// The leading ".//" limits the search to descendants of the parent argument. Only
			// the first match in document order is returned.
			nTokenDefinition = myXmlParentNode.SelectSingleNode(
				".//" + pt(enNodes.Token.ToString()) + "[" +
				pt(enNodes.Name.ToString()) + "=\"" +
				sTokenName + "\"]",
				NSMgr);
			return (nTokenDefinition);
		}

		/// <summary>
		/// OneStepLogonPolicyXpath
		/// </summary>
		public string OneStepLogonPolicyXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					// An absolute-style path from the root element name. If Document or its root
					// is null, the catch falls back to a "//" search anywhere in the document. The
					// other path properties follow the same pattern.
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.OneStepLogonPolicy.ToString()) + "/" + pt(enNodes.Status.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.OneStepLogonPolicy.ToString()) + "/" + pt(enNodes.Status.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// SpareKeyCommandXpath - This XPath gets the command on the SpareKey object
		/// </summary>
		public string SpareKeyCommandXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.Status.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.Status.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// SpareKeyOverrideCommandXpath - This XPath gets the command on the SpareKey override object
		/// </summary>
		public string SpareKeyOverrideCommandXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.SARMOverride.ToString()) + "/" + pt(enNodes.Status.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.SARMOverride.ToString()) + "/" + pt(enNodes.Status.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// ActivationCommandXpath - This returns any command that is associated with the NEW activation state.  (also
		/// could contain data
		/// </summary>
		public string ActivationCommandXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				return xPath;
			}
		}
        
		/// <summary>
		/// UserXpath - The first XPath part that is used to parse token & tib
		/// definition of user...
		/// </summary>
		public string UserXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// SystemPolicyXpath - XmlPath to access a system probably policy node...
		/// </summary>
		public string SystemPolicyXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString());
				}
				return xPath;
			}
		}
		
		/// <summary>
		/// UserPolicyXpath - The Xml path to get the node to a nuser policy node.
		/// </summary>
		public string UserPolicyXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// UserNTDomainFromUserXpath - Form the xPath following UserXpath to get the
		/// user's NT Domain they belong to...
		/// </summary>
		public string UserNTDomainFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.NTDomain.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNTDomainRoleFromUserXpath - Xml path to get the NT Domain Role of the user.
		/// </summary>
		public string UserNTDomainRoleFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.NTDomainRole.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserBiosRoleFromUserXpath - Xml path used to get the user's BIOS role.
		/// </summary>
		public string UserBiosRoleFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.BIOSRole.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserWindowsRoleFromUserXpath - Xml path to get the users Windows Role
		/// </summary>
		public string UserWindowsRoleFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.WindowsRole.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserWindowsRoleFromUserIdXpath - Xml path to get the users Windows Role
		/// </summary>
		public string UserWindowsRoleFromUserIdXpath
		{
			get
			{
				string xPath = pt(enNodes.WindowsRole.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNTDomainRoleFromUserIdXpath - Xml path from UserXpath to get the NT Domain
		/// Role.
		/// </summary>
		public string UserNTDomainRoleFromUserIdXpath
		{
			get
			{
				string xPath = pt(enNodes.NTDomainRole.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNTDomainXpath - Primary path to get the user's NT Domain they belong to...
		/// </summary>
		public string UserNTDomainXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.NTDomain.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.NTDomain.ToString());
				}
				return xPath;
			}
		}	

		/// <summary>
		/// UserIDFromUserXpath - The path to UserID from the UserXpath
		/// </summary>
		public string UserIDFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserIDXpath - The xml path to get user id
		/// </summary>
		public string UserIDXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString());
				}
				return xPath;
			}
		}	
		
		/// <summary>
		/// UserNameFromUserXpath - The path to the user name node from UserXpath
		/// </summary>
		public string UserNameFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.Name.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNameXpath - The xml path to get user name
		/// </summary>
		public string UserNameXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.Name.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.Name.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// UserFullNameFromUserXpath - Xml path to get the user's full name
		/// </summary>
		public string UserFullNameFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.FullName.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserFullNameFromUserIdXpath - Xml path to get the user's full name
		/// </summary>
		public string UserFullNameFromUserIdXpath
		{
			get
			{
				string xPath = pt(enNodes.FullName.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNameFromUserIdXpath - Xml path to get the user's name
		/// </summary>
		public string UserNameFromUserIdXpath
		{
			get
			{
				string xPath = pt(enNodes.Name.ToString());
				return xPath;
			}
		}
		/// <summary>
		/// UserNTDomainFromUserIdXpath - Xml path to get the user's NT domain
		/// </summary>
		public string UserNTDomainFromUserIdXpath
		{
			get
			{
				string xPath = pt(enNodes.NTDomain.ToString());
				return xPath;
			}
		}
		/// <summary>
		/// UserFullNameXpath - The xml path to get the full name of the user..
		/// </summary>
		public string UserFullNameXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.FullName.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.FullName.ToString());
				}
				return xPath;
			}
		}


		/// <summary>
		/// UserTokenNameFromUserXpath - This is actually the Token name field from a UserToken 
		/// object.
		/// </summary>
		public string UserTokenNameFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.Name.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserSpareKeyDataFromUserXpath - This is actually the SpareKeyData field 
		/// from a UserToken object.  This provides a mechanism to identify the related
		/// SpareKey from a given Password StaticToken.
		/// </summary>
		public string UserSpareKeyDataFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.SpareKeyData.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserTokenStatusFromUserXpath - This is the Status field which defines if 
		/// the service is enabled or disabled.  Not used but we will keep the xpath
		/// for reference. Is value is "Enabled" or "Disabled"
		/// </summary>
		public string UserTokenStatusFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.Status.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserTokenDomainsFromUserXpath - This is the Domains Xml node in the User/Token
		/// node...
		/// </summary>
		public string UserTokenDomainsFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.Domains.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserSUKFromUserXpath - Full xmlPath to get the SUK...
		/// </summary>
		public string UserSUKFromUserXpath
		{
			get
			{
				// The "../Name" predicate limits the match to the symmetric key of the token whose
				// Name equals TokenNameValue.Password.
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + 
							   "/" + pt(enNodes.SymmetricKey.ToString()) + 
							   "[../" + pt(enNodes.Name.ToString()) + "=\"" + TokenNameValue.Password + "\"]";

				return xPath;
													
			}
		}

		public string UserPayloadFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) +
	   						   "/" + pt(enNodes.Payload.ToString()) +
							   "[../" + pt(enNodes.Name.ToString()) + "=\"" + TokenNameValue.Password + "\"]";

				return xPath;

			}
		}



		/// <summary>
		/// UserCardReaderNameFromUserXpath - Here in case someone needs to use it - path from
		/// this object 'UserXpath' to get the data.
		/// </summary>
		public string UserCardReaderNameFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.CardReaderName.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserKeyboardLayFromUserXpath - a path from the user xpath to find the 
		/// keyboard data, but you must change the Token name to keyboard layout...
		/// </summary>
		public string UserKeyboardLayFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.KeyboardLayout.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNewAuthDataFromUserXpath - Since the UserXpath presumes an instance of the user
		/// this path is from that object to the NewAuthData node in it.
		/// </summary>
		public string UserNewAuthDataFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.NewAuthData.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserNewAuthDataXpath - This selects the NewAuthData for all users - 
		/// namely used for case where we are looking for an update. (only valid if 
		/// there is a user name in the enrollment xml doc.
		/// </summary>
		public string UserNewAuthDataXpath
		{
			get
			{
				string xPath = "//" + pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.NewAuthData.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserOldAuthDataFromUserXpath - Since the UserXpath presumes an instance of the user
		/// this path is from that object to the OldAuthData node in it.
		/// </summary>
		public string UserOldAuthDataFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString()) + "/" + pt(enNodes.OldAuthData.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserSIDFromUserXpath - This returns path to user SID from user XpathMeh
		/// because SID is the primary index.
		/// </summary>
		public string UserSIDFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.SID.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserSIDFromUserIdXpath - Xpath to get SID of UserID node
		/// </summary>
		public string UserSIDFromUserIdXpath
		{
			get
			{
				string xPath = pt(enNodes.SID.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokensFromUserXpath - get the tokens node from the parent user node
		/// </summary>
		public string TokensFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokenFromUserXpath - this returns the xPath to a token off of the 
		/// user node, e.g. m_xNameSpaceMgr used in conjunction with
		/// </summary>
		public string TokenFromUserXpath
		{
			get
			{
				string xPath = pt(enNodes.Tokens.ToString()) + "/" + pt(enNodes.Token.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokenNameFromTokensXpath - token name from Tokens Xpath, i.e. passed
		/// in passed to one of the UserXpaths...
		/// </summary>
		public string TokenNameFromTokensXpath
		{
			get
			{
				string xPath = pt(enNodes.Token.ToString()) + "/" + pt(enNodes.Name.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokenNameFromTokenXpath - name from token off of user node
		/// </summary>
		public string TokenNameFromTokenXpath
		{
			get
			{
				string xPath = pt(enNodes.Name.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokenDomainsFromTokensXpath - return node of domains from token xPath from user XPath
		/// </summary>
		public string TokenDomainsFromTokensXpath
		{
			get
			{
				string xPath = pt(enNodes.Token.ToString()) + "/" + pt(enNodes.Domains.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokenDomainsFromTokenXpath - return node of domains from token xPath
		/// </summary>
		public string TokenDomainsFromTokenXpath
		{
			get
			{
				string xPath = pt(enNodes.Domains.ToString());
				return xPath;
			}
		}

		public string TokenDomainFromTokensXpath
		{
			get
			{
				string xPath = pt(enNodes.Token.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// TokenDomainFromTokenXpath - return node of domain from token node xPath
		/// </summary>
		public string TokenDomainFromTokenXpath
		{
			get
			{
				string xPath = pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// UserSidXpath - get the user SID from the parent user node... 
		/// </summary>
		public string UserSidXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.SID.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.UserPolicy.ToString()) + "/" + pt(enNodes.User.ToString()) + "/" + pt(enNodes.UserID.ToString()) + "/" + pt(enNodes.SID.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainNameDPXpath - Returns the xpath for the domain name from DomainPolicies
		/// node.  Used to set or get - value will match pt(CDomainValue.enKnown.DomainPolicy.ToString()) 
		/// = "DomainPolicy" when we build the xml representation for the DomainDefinition
		/// </summary>
		public string DomainNameDPXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString());
				}
				return xPath;
			}
		}


		/// <summary>
		/// DomainNameXpath - Returns the name of a domain from Xml active_<domain>.xml
		/// xml representation.  Used to set or get - Path to Name 
		/// node - value will match enNodes.Name.ToString() = "Name" 
		/// when we build the xml representation from the <domain>.dat object.
		/// </summary>
		public string DomainNameXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DpmBiosDomainNameDPXpath - This is the path to the BIOS Name to return... used for
		/// specifically getting the domain name for a BIOS domain - we can only have 
		/// one at a time - we don't actually make this all possible object...
		/// </summary>
		public string DpmBiosDomainNameDPXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					// The predicate on the Name value picks out only the domain whose Name equals
					// the BIOS value, so this returns at most that domain's name.
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString()) + "[../" + pt(enNodes.Name.ToString()) + "=\"" + CDomainValue.enKnown.BIOS.ToString() + "\"]";
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString()) + "[../" + pt(enNodes.Name.ToString()) + "=\"" + CDomainValue.enKnown.BIOS.ToString() + "\"]";
				}
				return xPath;
			}
		}

		/// <summary>
		/// DpmBiosHpSpareKeyOverrideXpath - This is the path to the SARM Override
		/// In the BIOS Domain
		/// </summary>
		public string DpmBiosHpSpareKeyOverrideXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.SARMOverride.ToString()) + "/" + pt(enNodes.Status.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.SARMOverride.ToString()) + "/" + pt(enNodes.Status.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DpmBiosHPSpareKeyStateXpath - This is a specific xpath to the BIOS domain
		/// switch of the HPSpareKeyState.
		/// </summary>
		public string DpmBiosHPSpareKeyStateXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.HPSpareKeyState.ToString()) + "[../" + pt(enNodes.Name.ToString()) + "=\"" + CDomainValue.enKnown.BIOS.ToString() + "\"]";
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.HPSpareKeyState.ToString()) + "[../" + pt(enNodes.Name.ToString()) + "=\"" + CDomainValue.enKnown.BIOS.ToString() + "\"]";
				}
				return xPath;
			}
		}

		/// <summary>
		/// DpmBiosHPSpareKeyPolicyStatusXpath - This xPath is the state of the DPM policy that
		/// determines whether the feature is being prohibited or allowed (if BIOS is present
		/// on the system).
		/// </summary>
		public string DpmBiosHPSpareKeyPolicyStatusXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.Status.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.SpareKeyPolicy.ToString()) + "/" + pt(enNodes.Status.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainStatusXpath - This is the status of a domain - is it enabled or
		/// disabled in the UI>  This simply indicates whether the domain is selectable
		/// to allow authentication.
		/// </summary>
		public string DomainStatusXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Status.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Status.ToString());
				}
				return xPath;
			}
		}
		/// <summary>
		/// DomainActivationStateXpath - This is the activation state of the domain.  
		/// </summary>
		public string DomainActivationStateXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainActivationStateCommandXpath - This is for teh command that is associated with the 
		/// domain state.
		/// </summary>
		public string DomainActivationStateCommandXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Command.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainActivationStateDataXpath - This is for the data that is associated with the 
		/// domain state.
		/// </summary>
		public string DomainActivationStateDataXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Data.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Data.ToString());
				}
				return xPath;
			}
		}

		public string DomainXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainsXpath - return domains xpath
		/// </summary>
		public string DomainsXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainNameFromDomainsXpath - return name from domains Xpath
		/// </summary>
		public string DomainNameFromDomainsXpath
		{
			get
			{
				string xPath = pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.Name.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainStateFromDomainsXpath - return state from domains Xpath
		/// </summary>
		public string DomainStateFromDomainsXpath
		{
			get
			{
				string xPath = pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.State.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainStateFromDomainXpath - return state from DomainXpath
		/// </summary>
		public string DomainStateFromDomainXpath
		{
			get
			{
				string xPath = pt(enNodes.State.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainNameFromDomainXpath - return name from domain Xpath
		/// </summary>
		public string DomainNameFromDomainXpath
		{
			get
			{
				string xPath = pt(enNodes.Name.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainStatusFromDomainXpath - return status from domain Xpath
		/// </summary>
		public string DomainStatusFromDomainXpath
		{
			get
			{
				string xPath = pt(enNodes.Status.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainActivationStateFromDomainXpath - This is the activation state of the domain.  
		/// </summary>
		public string DomainActivationStateFromDomainXpath
		{
			get
			{
				string xPath = pt(enNodes.ActivationState.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainActivationStateCommandFromDomainXpath - This is for the command that is associated with the 
		/// domain state.
		/// </summary>
		public string DomainActivationStateCommandFromDomainXpath
		{
			get
			{
				string xPath = pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Command.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DomainActivationStateDataFromDomainXpath - This is for the data that is associated with the 
		/// domain state.
		/// </summary>
		public string DomainActivationStateDataFromDomainXpath
		{
			get
			{
				string xPath = pt(enNodes.ActivationState.ToString()) + "/" + pt(enNodes.Data.ToString());
				return xPath;
			}
		}

		/// <summary>
		/// DA_ActivationState - Returns domain ActivationState xpath - 
		/// from Xml active_<domain>.xml
		/// xml representation.  
		/// </summary>
		public string DA_ActivationState
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					// Unlike the other domain paths, this one has no DomainPolicy step, and its
					// fallback searches for any ActivationState element.
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.Domains.ToString()) + "/" + pt(enNodes.Domain.ToString()) + "/" + pt(enNodes.ActivationState.ToString());
				}
				catch (Exception)
				{
					xPath = "//" + pt(enNodes.ActivationState.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainInformationXpath - Path to the whole domain information node
		/// </summary>
		public string DomainInformationXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainInformation.ToString());
				}
				catch (Exception)
				{
					xPath = "//" + pt(enNodes.DomainInformation.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// DomainInformationDomainXpath - Path to the Domain node in which we could have
		/// multiple of...
		/// </summary>
		public string DomainInformationDomainXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.SystemPolicy.ToString()) + "/" + pt(enNodes.DomainInformation.ToString()) + "/" + pt(enNodes.Domain.ToString());
				}
				catch (Exception)
				{
					xPath = "//" + pt(enNodes.DomainInformation.ToString()) + "/" + pt(enNodes.Domain.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// WindowHandleXpath - Return path to window handle...
		/// </summary>
		public string WindowHandleXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.WindowHandle.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.WindowHandle.ToString());
				}
				return xPath;
			}
		}

		/// <summary>
		/// VersionXpath - The xml path to get the xml schema version
		/// </summary>
		public string VersionXpath
		{
			get
			{
				string xPath = string.Empty;
				try
				{
					xPath = pt(Document.DocumentElement.Name) + "/" + pt(enNodes.Version.ToString());
				}
				catch
				{
					xPath = "//" + pt(enNodes.Version.ToString());
				}
				return xPath;
			}
		}



        /// <summary>
        /// Reformats a string representation of a hexadecimal number as an
        /// eight digit "0x" prefixed DWORD string.  The value is left unchanged
        /// if it cannot be parsed.
        /// </summary>
        /// <param name="sKeyboardLayout">String representation of a hexadecimal number.</param>
        public static void FormatKeyboardLayout(ref string sKeyboardLayout)
        {
            string saveValue = sKeyboardLayout;

            try
            {
                // Parsing as HexNumber takes bare hex digits only; a "0x" prefix fails the parse.
                // That leaves a value already in "0x" form unchanged, so formatting twice is
                // harmless.
                int numValue = Int32.Parse(sKeyboardLayout, System.Globalization.NumberStyles.HexNumber);
                // Pads to eight upper-case hex digits, for example "409" becomes "0x00000409".
                // Values whose top bit is set parse as negative int, but X8 still prints the
                // eight-digit bit pattern.
                sKeyboardLayout = string.Format("0x{0:X8}", numValue);
            }
            catch
            {   
                // On any parse failure the caller's string is restored, so the ref argument is
                // never left half-changed.
                sKeyboardLayout = saveValue;
            }
        }

        /// <summary>
        /// Converts a string representation of a hexadecimal number to DWORD.
        /// A string is retrieved from KeyboardLayout node in testdefinition.xml.
        /// A function uses the string as input value for conversion.
        /// </summary>
        /// <param name="sKeyboardLayout">String representation of a hexadecimal number.</param>
        /// <returns>DWORD after conversion.</returns>
        public static uint ConvertKeyboardLayout(string sKeyboardLayout)
        {
            string conversionFactor = sKeyboardLayout;
            uint retValue = uint.MaxValue;
            try
            {
                FormatKeyboardLayout(ref conversionFactor);
                // After formatting, an empty string or the NA marker (compared case-insensitively)
                // both map to 0, not to uint.MaxValue.
                if (conversionFactor == string.Empty)
                {
                    retValue = 0;
                }
                else if (conversionFactor.ToLowerInvariant() == enHexValue.NA.ToString().ToLowerInvariant())
                {
                    retValue = 0;
                }
                else
                {
                    // Converts the unformatted input, not conversionFactor. Example: "409" gives
                    // 0x409 = 1033. Convert.ToInt32 with base 16 also accepts a leading "0x".
                    retValue = (uint)Convert.ToInt32(sKeyboardLayout, 16);
                }
            }
            catch
            {
                // Any conversion failure also yields 0, so the uint.MaxValue start value is only a
                // placeholder and is never returned.
                retValue = 0;
            }
            return retValue;
        }

        /// <summary>
        /// CopyStringData - Copies string data to a byte array at a given length
        /// and returns the end offset of copy.
        /// </summary>
        /// <param name="iStartingOffset">Starting location in byte array
        /// <param name="sDataIn">String data to copy to byte array.
        /// <param name="abyDataDest">Byte array to copy data to.
        /// <returns>integer length of bytes to copy (length * 2 + 2) </returns>
        public static int CopyStringData(int iStartingOffset, string sDataIn, ref byte[] abyDataDest)
        {
            Encoding enc = Encoding.Unicode;

            // This overload fixes the encoding to UTF-16 little-endian, two bytes per char, so
            // "abc" takes 2 + 6 = 8 bytes.
            return CopyStringData(iStartingOffset, sDataIn, ref abyDataDest, enc);
        }

        /// <summary>
        /// CopyStringData - Copies string data to a byte array at a given length
        /// and returns the end offset of copy.
        /// </summary>
        /// <param name="iStartingOffset">Starting location in byte array
        /// <param name="sDataIn">String data to copy to byte array.
        /// <param name="abyDataDest">Byte array to copy data to.
        /// <param name="enc">The encoding to use for the data.
        /// <returns>integer length of bytes to copy (length * 2 + 2) </returns>
        public static int CopyStringData(int iStartingOffset, string sDataIn, ref byte[] abyDataDest, Encoding enc)
        {
            // Holds size of copy
            short dataSize = 0;

            // Holds the end of copy offset.
            int iEndingOffset = 0;

            // Holds the current index in the byte array.
            int iCurrentIndex = iStartingOffset;

            // Calculate the size of the copy.
            dataSize = (short)getSize(sDataIn, enc);

            // Temporary byte array to hold the lenght of copy bytes.
            byte[] abyTempData = BitConverter.GetBytes(dataSize);

            // Copy the size of the data to the output structure.
            abyTempData.CopyTo(abyDataDest, iCurrentIndex);

            // Increment the index by short byte size.
            iCurrentIndex += 2;

            // If the data size is not 0....copy the data to destination buffer.
            if (dataSize != 0)
            {
                // Convert the data to a byte array.
                byte[] abySettings = enc.GetBytes(sDataIn);

                // Copy data to destination buffer.
                abySettings.CopyTo(abyDataDest, iCurrentIndex);
            }

            // Calculate the ending offset in the destination buffer.
            iEndingOffset = iStartingOffset + (short)sizeof(short) + dataSize;

            // return the end of copy offset
            return (iEndingOffset);
        }


        /// <summary>
        /// CopyArrayData - Copies an array of data to an array of bytes and returns
        /// the end index.
        /// </summary>
        /// <param name="iStartingOffset">Starting location in byte array
        /// <param name="abyDataSource">Byte array to copy data from in byte array.
        /// <param name="abyDataDest">Byte array to copy data to.
        /// <returns>integer length of bytes to copy (length * 2 + 2) </returns>
        public static int CopyArrayData(int iStartingOffset, byte[] abyDataSource, ref byte[] abyDataDest)
        {
            // holds the return data
            int iRetValue = 0;

            // Holds the end of copy offset.
            int iCurrentIndex = iStartingOffset;

            // Same layout as CopyStringData: a 2-byte length prefix then the raw bytes. A 3-byte
            // source at offset 10 fills bytes 10 to 14 and returns 15.
            if (abyDataSource != null)
            {
                // Source lengths above 32767 wrap when cast to short, so the prefix no longer
                // matches the bytes copied after it.
                byte[] abySize = BitConverter.GetBytes((short)abyDataSource.Length);

                abySize.CopyTo(abyDataDest, iCurrentIndex);

                iCurrentIndex += sizeof(short);
                
                abyDataSource.CopyTo(abyDataDest, iCurrentIndex);

                iCurrentIndex += abyDataSource.Length;
            }
            else
            {
                // save for size
                abyDataDest[iCurrentIndex++] = 0;
                // A null source still takes two bytes, a zero length, so readers can always step
                // over a fixed prefix. It returns start + 2.
                abyDataDest[iCurrentIndex++] = 0;
            }

            iRetValue = iCurrentIndex;

            // return the end of copy offset
            return iRetValue;
        }

        /// <summary>
        /// CopyArrayData2 - Copies an array of data to an array of bytes and returns
        /// the end index.
        /// </summary>
        /// <param name="iStartingOffset">Starting location in byte array
        /// <param name="abyDataSource">Byte array to copy data from in byte array.
        /// <param name="abyDataDest">Byte array to copy data to.
        /// <returns>integer length of bytes to copy (length * 2 + 2) </returns>
        public static int CopyArrayData2(int iStartingOffset, byte[] abyDataSource, ref byte[] abyDataDest)
        {
            // holds the return data
            int iRetValue = 0;

            // Holds the end of copy offset.
            int iCurrentIndex = iStartingOffset;

            // Unlike CopyArrayData, no length prefix is written, so the reader must already know
            // the length. A null source writes nothing and returns the start offset unchanged.
            if (abyDataSource != null)
            {
                abyDataSource.CopyTo(abyDataDest, iCurrentIndex);

                iCurrentIndex += abyDataSource.Length;
            }

            iRetValue = iCurrentIndex;

            // return the end of copy offset
            return iRetValue;
        }

        /// <summary>
        /// getSize - This helper function returns the size of a stream.  If
        /// no encoding is passed it assumes unicode.
        /// that is passed in.
        /// </summary>
        /// <param name="sData">string you would like to get the callwise size of</param>
        /// <returns>int length of stream</returns>
        public static int getSize(string sData)
        {
            // UTF-16 is assumed here, matching the two-argument CopyStringData default, so sizes
            // from this overload agree with what that overload writes.
            Encoding enc = Encoding.Unicode;

            return getSize(sData, enc);
        }

        /// <summary>
        /// getSize - This public function returns the size in bytes of the array
        /// that is passed in.  Use this call if you _know_ the encoding being used
        /// for your data 
        /// </summary>
        /// <param name="sData">string - data to get bytewise length of</param>
        /// <param name="enc">Encoding - use the Encoding enumerator.  Currently it is only
        /// important that if we are ultimately going to write the stream to a file,
        /// that we are aware of whether it is ANSI or UNICODE data.  You need to 
        /// consider this fact before calling this function....  This object expects UNICODE
        /// internally, so UNICODE should be passed to it....(from a string object).</param>
        /// <returns>int length of stream</returns>
        public static int getSize(string sData, Encoding enc)
        {
            int i = 0;
            try
            {
                // Null and empty strings both count as 0 bytes, and any encoder failure is
                // swallowed and also yields 0, so a return of 0 does not prove the input was
                // empty.
                if (!string.IsNullOrEmpty(sData))
                {
                    i = enc.GetByteCount(sData);
                }
            }
            catch (Exception)
            {
            }
            return i;
        }

        /// <summary>
        /// getSize - This helper function returns the size of a stream that
        /// is passed in.
        /// </summary>
        /// <param name="abyData">byte[] - byte arra to get call wise size of</param>
        /// <returns>int length of stream - a null value in abyData returns 0</returns>
        public static int getSize(byte[] abyData)
        {
            int i = 0;
            try
            {
                // A null array is reported as length 0 rather than throwing.
                if (abyData != null)
                {
                    i = abyData.Length;
                }
            }
            catch (Exception)
            {
            }
            return i;
        }

		#endregion
	}
}
