/*
 * Builds a sample XML document from an XML schema by walking its first global element and writing
 * elements, attributes and text to an XmlTextWriter backed by a StringBuilder. The element,
 * particle, content-model and attribute writers recurse through complex types, derivations and
 * attribute groups. Every leaf value ends in WriteSampleDataValue, which writes random numbers and
 * fixed strings or, when EmptyValue is set, zeros and empty strings. Restricted simple types take
 * their text from a facet instead. The writer and builder are created once per instance and never
 * reset, so each instance yields one sample; the finished text is parsed into an XmlDocument at
 * the end.
 */
namespace Node.DEAdapter.Xml 
{
	using System;
	using System.Text;
	using System.IO;
	using System.Xml;
	using System.Xml.Schema;
	using System.Web;

	/// <summary>
	/// This class provides XML string from XML schema file.
	/// </summary>
	public class XmlSchemaSample
	{
		#region - xml data types -

		/// <summary>
		/// These are compared with the lowercased, trimmed type name, so XSD names such as
		/// unsignedInt match whatever their case.
		/// </summary>
		private static string XSD_TYPE_BOOLEAN = "boolean";
		private static string XSD_TYPE_DATE = "date";
		private static string XSD_TYPE_TIME = "time";

		private static string XSD_TYPE_INT = "int";
		private static string XSD_TYPE_INTEGER = "integer";
		private static string XSD_TYPE_LONG = "long";
		private static string XSD_TYPE_SHORT = "short";

		private static string XSD_TYPE_FLOAT = "float";
		private static string XSD_TYPE_DECIMAL = "decimal";
		private static string XSD_TYPE_DOUBLE = "double";

		private static string XSD_TYPE_QNAME = "qname";
		private static string XSD_TYPE_STRING = "string";
		private static string XSD_TYPE_UNSIGNEDINT = "unsignedint";
		private static string XSD_TYPE_UNSIGNEDLONG = "unsignedlong";
		private static string XSD_TYPE_UNSIGNEDSHORT = "unsignedshort";
		private static string XSD_TYPE_NONNEGATIVEINTEGER = "nonnegativeinteger";
		private static string XSD_TYPE_NONPOSITIVEINTEGER = "nonpositiveinteger";
		#endregion
		#region Constant Variables

		/// <summary>
		/// Random integers fall in 0 to 99; decimal values divide such an integer by one from 10 to
		/// 19.
		/// </summary>
		private static int RANDOM_VALUE = 100;
		private static int RANDOM_LOWER = 10;
		private static int RANDOM_UPPER = 20;

		/// <summary>
		/// Default upper bound on repetitions of each particle; see WriteSampleParticle.
		/// </summary>
		private static int OCCURS_NUM = 1;

		private static string STRING_VALUE = "string";
		private static string BOOL_VALUE = "true";
		private static string DATE_VALUE = "2002-12-12";
		private static string TIME_VALUE = "14:20:00-05:00";
		private static string QUALIFIED_NAME_VALUE = "qualified_name";
		private static string NOT_SUPPORT = "Not supported for this type: ";

		private static string EMPTY_INT = "0";
		private static string EMPTY_DOUBLE = "0.00";
		private static string EMPTY_STRING = "";

		#endregion

		#region Instace variables

		/// <summary>
		/// Caps how many times a repeatable particle is written; the int constructor sets it.
		/// </summary>
		private int repeat_number = OCCURS_NUM;

		private StringBuilder stringBuilder = null;
		private XmlTextWriter xmlWriter = null;
		private XmlSchema xmlSchema = null;

		/// <summary>
		/// When true, leaf values are written as zeros, empty strings or the fixed date, time and
		/// boolean values instead of random ones.
		/// </summary>
		private bool bEmptyValue = false;
		
		#endregion

		public XmlSchemaSample()
		{
			stringBuilder = new StringBuilder ();
			// All output goes to stringBuilder through this writer, so every nested call appends
			// to the same text.
			xmlWriter = new XmlTextWriter (new StringWriter (stringBuilder));
		}

		public XmlSchemaSample(int repeatNumber)
		{
			repeat_number = repeatNumber;

			stringBuilder = new StringBuilder ();
			xmlWriter = new XmlTextWriter (new StringWriter (stringBuilder));
		}

		/// <summary>
		/// Retrieve xml sample string from the xml schema file.
		/// </summary>
		/// <param name="path">XML Schema file full name</param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns>XmlDocument</returns>
		public XmlDocument WriteSample (string path, string userName, string password)
		{
			XmlSchemaUtility schemaUtility = new XmlSchemaUtility ();
			
			XmlSchema schema = schemaUtility.GetXmlSchema (path, userName, password);

			return WriteSample (schema);
		}

		/// <summary>
		/// Retrieve xml sample string from the xml schema file.
		/// </summary>
		/// <param name="source">XML Schema file full url path or web service name</param>
		/// <returns>XmlDocument</returns>
		public XmlDocument WriteSample (string source)
		{
			XmlSchemaUtility schemaUtility = new XmlSchemaUtility ();

			XmlSchema schema = schemaUtility.GetXmlSchema (source);

			return WriteSample(schema);
		}

		/// <summary>
		/// get or set the empty value with XML sample
		/// </summary>
		public bool EmptyValue
		{
			get { return bEmptyValue; }
			set { bEmptyValue = value; }
		}

		/// <summary>
		/// Retrieve xml sample string from the xml schema file.
		/// </summary>
		/// <param name="xmlSchema">XML Schema Object</param>
		/// <returns>XmlDocument</returns>
		public XmlDocument WriteSample (XmlSchema xmlSchema)
		{
			try
			{
				// Kept for looking up base types and attribute groups during the walk. Elements
				// and ElementType are filled only once the schema has been compiled, so an
				// uncompiled schema gives no element here and the empty text then fails to load.
				this.xmlSchema = xmlSchema;
            
				// The first global element is the document element, so a schema that declares
				// several still gives one well-formed document.
				foreach (XmlSchemaElement element in xmlSchema.Elements.Values)
				{
					WriteSampleElement (element);
					break;
				}

				XmlDocument doc = new XmlDocument();
				// Parsing the written text returns a DOM and also checks that it is well formed; a
				// second call on the same instance appends a second root, which fails here and is
				// rethrown wrapped.
				doc.LoadXml(stringBuilder.ToString());

				return doc;
			}
			catch (Exception ex)
			{
                // Every failure, including a parse error, reaches the caller as
                // UtilityXmlException with the cause as inner exception.
                throw new UtilityXmlException(UtilityXmlException.base_message, ex);
			}
		}

        /// <summary>
        /// Method to get XML sample string from a schema
        /// </summary>
        /// <returns>xml sample string</returns>
        public string ToXmlString()
        {
            if (stringBuilder != null)
                return stringBuilder.ToString();
            else
                return "";
        }

		private void WriteSampleElement (XmlSchemaElement element)
		{
			// The name and namespace come from the compiled QualifiedName, which also resolves
			// elements declared by ref.
			xmlWriter.WriteStartElement (element.QualifiedName.Name, element.QualifiedName.Namespace);

			if (element.ElementType is XmlSchemaComplexType)
			{
				XmlSchemaComplexType complexType = (XmlSchemaComplexType) element.ElementType;

				// Derived complex types are written through their content model; a plain complex
				// type writes its attributes before its particle, since the writer accepts
				// attributes only before child content.
				if(complexType.ContentModel != null)
				{
					WriteSampleContentValue(complexType.ContentModel.Content);
				}
				else
				{
					if (complexType.Attributes != null)
						WriteSampleAttributes(complexType.Attributes);

					if (complexType.Particle != null)
						WriteSampleParticle(complexType.Particle);
				}
			}
			else if (element.ElementType is XmlSchemaSimpleType)
			{
				WriteSampleValue (element.ElementType);
			}
			else
			{
				// Otherwise only the local part of the type name, such as "int", selects the
				// value.
				WriteSampleValue (element.SchemaTypeName.Name);
			}

			xmlWriter.WriteEndElement();
		}

		private void WriteSampleContentValue(XmlSchemaContent content)
		{
			if (content is XmlSchemaComplexContentExtension)
			{
				XmlSchemaComplexContentExtension complexExtension = (XmlSchemaComplexContentExtension) content;

				XmlQualifiedName baseTypeName = complexExtension.BaseTypeName;

				// SchemaTypes holds the types declared in the schema, not built-in ones, so a base
				// such as xs:anyType gives null and only the extension's own attributes and
				// particle are written.
				XmlSchemaObject schemaObject = xmlSchema.SchemaTypes[baseTypeName];
				XmlSchemaComplexType complexSchema = schemaObject as XmlSchemaComplexType;

				// The attributes of the base and of the extension come before any content.
				if (complexSchema != null && complexSchema.Attributes != null)
					WriteSampleAttributes(complexSchema.Attributes);

				if(complexExtension.Attributes != null)
					WriteSampleAttributes(complexExtension.Attributes);

				if(complexSchema != null)
				{
					if (complexSchema.Particle != null)
						WriteSampleParticle(complexSchema.Particle);
				}
				else if (schemaObject is XmlSchemaSimpleType)
					WriteSampleValue ((XmlSchemaSimpleType) schemaObject);

				// Base content is written before the extension's own particle, which follows the
				// order in which XSD extension appends content.
				if (complexExtension.Particle != null)
					WriteSampleParticle(complexExtension.Particle);
			}
			else if (content is XmlSchemaComplexContentRestriction)
			{
				XmlSchemaComplexContentRestriction complexRestriction = (XmlSchemaComplexContentRestriction) content;

				if (complexRestriction.Attributes != null)
					WriteSampleAttributes(complexRestriction.Attributes);

				if (complexRestriction.Particle != null)
					WriteSampleParticle(complexRestriction.Particle);
			}
			else if(content is XmlSchemaSimpleContentExtension)
			{
				XmlSchemaSimpleContentExtension simpleExtension = (XmlSchemaSimpleContentExtension) content;

				XmlQualifiedName baseTypeName = simpleExtension.BaseTypeName;

				// A base declared in the schema is written through its type object; a built-in
				// base such as xs:decimal is not in SchemaTypes, so its local name picks the
				// value.
				XmlSchemaObject schemaObject = xmlSchema.SchemaTypes[baseTypeName];

				// The attributes come before the text value.
				if(simpleExtension.Attributes != null)
					WriteSampleAttributes(simpleExtension.Attributes);

				if (schemaObject != null)
					WriteSampleValue((XmlSchemaType) schemaObject);
				else
					WriteSampleValue(baseTypeName.Name);
			}
			else if (content is XmlSchemaSimpleContentRestriction)
			{
				XmlSchemaSimpleContentRestriction simpleRestriction = (XmlSchemaSimpleContentRestriction) content;

				// A simple-content restriction writes its attributes but no text value.
				if(simpleRestriction.Attributes != null)
					WriteSampleAttributes(simpleRestriction.Attributes);
			}
		}

		private void WriteSampleAttributes (XmlSchemaObjectCollection attributes)
		{
			foreach (Object attribute in attributes)
			{
				if (attribute is XmlSchemaAttribute)
				{
					WriteSampleAttribute ((XmlSchemaAttribute) attribute);
				}
				else 
				{
					// Anything that is not an attribute is treated as an attribute-group reference
					// and resolved in this schema's AttributeGroups, and the recursion expands
					// nested groups.
					XmlSchemaAttributeGroup attributeGroup = (XmlSchemaAttributeGroup) (xmlSchema.AttributeGroups[((XmlSchemaAttributeGroupRef) attribute).RefName]);
					WriteSampleAttributes (attributeGroup.Attributes);
				}
			}
		}


		private void WriteSampleAttribute (XmlSchemaAttribute attribute)
		{
			// Between WriteStartAttribute and WriteEndAttribute, WriteString sets the attribute
			// value, so the same value helpers serve elements and attributes.
			xmlWriter.WriteStartAttribute (attribute.QualifiedName.Name, 
				attribute.QualifiedName.Namespace);
	        
			if (attribute.AttributeType is XmlSchemaSimpleType)
				WriteSampleValue (attribute.AttributeType);
			else
				WriteSampleValue (attribute.SchemaTypeName.Name);

			xmlWriter.WriteEndAttribute();
		}

		private void WriteSampleParticle (XmlSchemaParticle particle)
		{
			// The particle is written min(repeat_number, MaxOccurs) times: with the default 1 and
			// maxOccurs="unbounded" that is once, with repeat_number 3 and maxOccurs="2" twice.
			// MinOccurs is not read, so an optional element still appears, while maxOccurs="0"
			// writes nothing.
			decimal maxOccurs = repeat_number;

			if(particle.MaxOccurs < repeat_number)
				maxOccurs = particle.MaxOccurs;

			for(int i=0; i<maxOccurs; i++)
			{
				if (particle is XmlSchemaElement)
				{
					WriteSampleElement ((XmlSchemaElement) particle);
				}
				else if (particle is XmlSchemaSequence)
				{
					// Sequence items are written in order and the whole sequence repeats as one
					// unit; choice, all and any particles are not expanded and write the
					// not-supported text instead.
					foreach (XmlSchemaObject schemaObject in ((XmlSchemaSequence) particle).Items)
					{
						XmlSchemaParticle particle_next = (XmlSchemaParticle) (schemaObject);

						WriteSampleParticle(particle_next);
					}
				}
				else
				{
					xmlWriter.WriteString (NOT_SUPPORT + particle.ToString());
				}
			}
		}

		private void WriteSampleValue (object schemaType)
		{
			if (schemaType is XmlSchemaSimpleType)
			{
				// Restrictions are read through their facets; a list gives one value of its item
				// type and a union one value of its first member type.
				XmlSchemaSimpleTypeContent simpleType = ((XmlSchemaSimpleType) schemaType).Content;
            
				if (simpleType is XmlSchemaSimpleTypeRestriction)
					WriteSampleRestrictionValue ((XmlSchemaSimpleTypeRestriction) simpleType);
				else if (simpleType is XmlSchemaSimpleTypeList)
					WriteSampleValue (((XmlSchemaSimpleTypeList) simpleType).BaseItemType);
				else if (simpleType is XmlSchemaSimpleTypeUnion)
					WriteSampleValue (((XmlSchemaSimpleTypeUnion) simpleType).BaseMemberTypes[0]);
				else
					WriteSampleDataValue(((XmlSchemaSimpleType) schemaType).Name);
			}
			else
			{
				WriteSampleDataValue(((XmlSchemaType) schemaType).Name);
			}
		}

		private void WriteSampleValue(string typeName)
		{
			WriteSampleDataValue(typeName);
		}

		private void WriteSampleDataValue(string type)
		{
			// EmptyValue is read at every leaf, so setting it before WriteSample affects the whole
			// sample.
			if(bEmptyValue)
				WriteSampleDataWithEmptyValue(type);
			else
				WriteSampleDataWithValue(type);
		}

		private void WriteSampleDataWithValue(string type)
		{
			Random rand = new Random ();

			if (type.ToLower().Trim() == XSD_TYPE_BOOLEAN)
				xmlWriter.WriteString(BOOL_VALUE);
			else if (type.ToLower().Trim() == XSD_TYPE_INT || 
				type.ToLower().Trim() == XSD_TYPE_INTEGER || 
				type.ToLower().Trim() == XSD_TYPE_LONG ||
				type.ToLower().Trim() == XSD_TYPE_SHORT )
			{
				// int, integer, long and short all get 0 to 99, which fits even a short.
				xmlWriter.WriteString (rand.Next (RANDOM_VALUE).ToString());
			}
			else if (type.ToLower().Trim() == XSD_TYPE_FLOAT || 
				type.ToLower().Trim() == XSD_TYPE_DECIMAL ||
				type.ToLower().Trim() == XSD_TYPE_DOUBLE)
			{
				// Example: Next(100) gives 57 and Next(10, 20) gives 12, so 57/12 is 4.75 and
				// "#.00" writes "4.75"; a zero numerator writes ".00" because "#" drops a leading
				// zero, and the current culture chooses the decimal separator.
				xmlWriter.WriteString ((((float)rand.Next (RANDOM_VALUE))/((float)rand.Next (RANDOM_LOWER, RANDOM_UPPER))).ToString("#.00"));
			}
			else if (type.ToLower().Trim() == XSD_TYPE_QNAME)
				xmlWriter.WriteString (QUALIFIED_NAME_VALUE + rand.Next (RANDOM_VALUE));
			else if (type.ToLower().Trim() == XSD_TYPE_DATE)
				xmlWriter.WriteString (DATE_VALUE);
			else if (type.ToLower().Trim() == XSD_TYPE_TIME)
				xmlWriter.WriteString (TIME_VALUE);
			else if (type.ToLower().Trim() == XSD_TYPE_STRING) 
				xmlWriter.WriteString (STRING_VALUE + rand.Next (RANDOM_VALUE));
			else if (type.ToLower().Trim() == XSD_TYPE_UNSIGNEDLONG || 
				type.ToLower().Trim() == XSD_TYPE_UNSIGNEDINT || 
				type.ToLower().Trim() == XSD_TYPE_UNSIGNEDSHORT)
			{
				xmlWriter.WriteString (rand.Next (RANDOM_VALUE).ToString());
			}
			else if (type.ToLower().Trim() == XSD_TYPE_NONNEGATIVEINTEGER)
			{
				xmlWriter.WriteString (rand.Next (RANDOM_VALUE).ToString());
			}
			else if (type.ToLower().Trim() == XSD_TYPE_NONPOSITIVEINTEGER)
			{
				// The "-" prefix keeps the value non-positive; a draw of 0 gives "-0".
				xmlWriter.WriteString ("-" + rand.Next (RANDOM_VALUE).ToString());
			}
			else if (type.ToLower().Trim() == EMPTY_STRING)
				xmlWriter.WriteString (STRING_VALUE + rand.Next (RANDOM_VALUE));
			else
				xmlWriter.WriteString (NOT_SUPPORT + type);

		}

		private void WriteSampleDataWithEmptyValue(string type)
		{
			// replace the mock with empty value
			if (type.ToLower().Trim() == XSD_TYPE_BOOLEAN)
				xmlWriter.WriteString(BOOL_VALUE);
			else if (type.ToLower().Trim() == XSD_TYPE_INT || 
				type.ToLower().Trim() == XSD_TYPE_INTEGER || 
				type.ToLower().Trim() == XSD_TYPE_LONG ||
				type.ToLower().Trim() == XSD_TYPE_SHORT )
			{
				xmlWriter.WriteString (EMPTY_INT);
			}
			else if (type.ToLower().Trim() == XSD_TYPE_FLOAT || 
				type.ToLower().Trim() == XSD_TYPE_DECIMAL ||
				type.ToLower().Trim() == XSD_TYPE_DOUBLE)
			{
				xmlWriter.WriteString (EMPTY_DOUBLE);
			}
			else if (type.ToLower().Trim() == XSD_TYPE_QNAME)
				xmlWriter.WriteString (EMPTY_STRING);
			else if (type.ToLower().Trim() == XSD_TYPE_DATE)
				xmlWriter.WriteString (DATE_VALUE);
			else if (type.ToLower().Trim() == XSD_TYPE_TIME)
				xmlWriter.WriteString (TIME_VALUE);
			else if (type.ToLower().Trim() == XSD_TYPE_STRING) 
				xmlWriter.WriteString (EMPTY_STRING);
			else if (type.ToLower().Trim() == XSD_TYPE_UNSIGNEDLONG || 
				type.ToLower().Trim() == XSD_TYPE_UNSIGNEDINT || 
				type.ToLower().Trim() == XSD_TYPE_UNSIGNEDSHORT)
			{
				xmlWriter.WriteString (EMPTY_INT);
			}
			else if (type.ToLower().Trim() == XSD_TYPE_NONNEGATIVEINTEGER)
			{
				xmlWriter.WriteString (EMPTY_INT);
			}
			else if (type.ToLower().Trim() == XSD_TYPE_NONPOSITIVEINTEGER)
			{
				xmlWriter.WriteString (EMPTY_INT);
			}
			else if (type.ToLower().Trim() == EMPTY_STRING)
				xmlWriter.WriteString (EMPTY_STRING);
			else
				xmlWriter.WriteString (NOT_SUPPORT + type);

		}

		private void WriteSampleRestrictionValue (XmlSchemaSimpleTypeRestriction schemaType)
		{
			// The value of one facet is written: the first that gives text, so a restriction with
			// several facets still yields a single value.
			foreach (XmlSchemaObject facet in schemaType.Facets)
			{
				if (facet is XmlSchemaEnumerationFacet)
				{
					xmlWriter.WriteString (((XmlSchemaEnumerationFacet) facet).Value);
					break;
				}
				else if (facet is XmlSchemaPatternFacet)
				{
					xmlWriter.WriteString (GetSamplePatternValue (((XmlSchemaPatternFacet) facet).Value));
				}
				else if (facet is XmlSchemaLengthFacet)
				{
					continue;
				}
				else if (facet is XmlSchemaMaxLengthFacet)
				{
					xmlWriter.WriteString (((XmlSchemaMaxLengthFacet) facet).Value);
				}
				else if (facet is XmlSchemaMaxInclusiveFacet)
				{
					xmlWriter.WriteString (((XmlSchemaMaxInclusiveFacet) facet).Value);
				}
				else if (facet is XmlSchemaMaxExclusiveFacet)
				{
					xmlWriter.WriteString (((XmlSchemaMaxExclusiveFacet) facet).Value);
				}
				else if (facet is XmlSchemaMinLengthFacet)
				{
					xmlWriter.WriteString (((XmlSchemaMinLengthFacet) facet).Value);
				}
				else if (facet is XmlSchemaMinInclusiveFacet)
				{
					xmlWriter.WriteString (((XmlSchemaMinInclusiveFacet) facet).Value);
				}
				else if (facet is XmlSchemaMinExclusiveFacet)
				{
					xmlWriter.WriteString (((XmlSchemaMinExclusiveFacet) facet).Value);
				}
				else if (facet is XmlSchemaFractionDigitsFacet)
				{
					continue;
				}
				else if (facet is XmlSchemaTotalDigitsFacet)
				{
					xmlWriter.WriteString (GetSampleTotalDigitsValue (((XmlSchemaTotalDigitsFacet) facet).Value));
				}
				else if (facet is XmlSchemaWhiteSpaceFacet)
				{
					xmlWriter.WriteString (((XmlSchemaWhiteSpaceFacet) facet).Value);
				}
				else
					xmlWriter.WriteString (NOT_SUPPORT + facet.ToString());
				break;
			}
		}

		/// <summary>
		/// Builds as many zeros as totalDigits says: "3" gives "000"; a non-numeric value throws
		/// from Convert.ToInt32.
		/// </summary>
		private string GetSampleTotalDigitsValue (string pattern)
		{
			if (pattern == null || (pattern.Trim () == ""))
				return EMPTY_STRING;
			else 
			{
				string total = "";
				int number = System.Convert.ToInt32 (pattern);

				for (int i = 0; i < number; i ++)
					total += "0";

				return total;
			}
		}

		/// <summary>
		/// Only the [0-9] and [A-Z] classes are replaced, by "1" and "A", each repeated by a
		/// following {n} or {n,m}; all other pattern text is copied literally. Example:
		/// "[0-9]{3}-[A-Z]{2}" becomes "111-AA", and "[0-9]+" becomes "1+".
		/// </summary>
		private string GetSamplePatternValue (string pattern)
		{
			if (pattern == null || (pattern.Trim () == ""))
				return EMPTY_STRING;
			else
			{
				string sample = pattern;
				int index = 0;
				string left = "";
				string right = "";
				int num = 0;
				int closeIndex = 0;
				
				// handle the "[0-9]" count in string 
				while(sample.IndexOf("[0-9]") != -1)
				{
					// Each pass replaces the first remaining class and rebuilds sample; the
					// inserted digits cannot recreate the class text, so the loop ends once none
					// are left.
					index = sample.IndexOf("[0-9]");

					left = sample.Substring(0, index);

					// 5 is the length of "[0-9]".
					right = sample.Substring(index + 5);
					
					if(right.StartsWith("{"))
					{
						// if there is "{x}", x means the count number
						closeIndex = right.IndexOf("}");
						// A range such as "{2,4}" gives its least count.
						num = System.Convert.ToInt32(right.Substring(1, closeIndex - 1).Split(',')[0]);

						for(int i=0; i<num; i++)
						{
							left = left + "1";
						}

						// Cutting past "}" removes the quantifier, so it is not copied into the
						// output.
						right = right.Substring(closeIndex + 1);
					}
					else
						left = left + "1";

					sample = left + right;
				}

				
				// handle the "[A-Z]" count in string 
				while(sample.IndexOf("[A-Z]") != -1)
				{
					index = sample.IndexOf("[A-Z]");

					left = sample.Substring(0, index);

					right = sample.Substring(index + 5);
					
					if(right.StartsWith("{"))
					{
						// if there is "{x}", x means the count number
						closeIndex = right.IndexOf("}");
						// As with digits, a range uses its least count: "[A-Z]{2,4}" gives "AA".
						num = System.Convert.ToInt32(right.Substring(1, closeIndex - 1).Split(',')[0]);

						for(int i=0; i<num; i++)
						{
							left = left + "A";
						}

						right = right.Substring(closeIndex + 1);
					}
					else
						left = left + "A";

					sample = left + right;
				}
				
				return sample;
			}
		}
	}
}
