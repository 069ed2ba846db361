/*
 * DecodeConfigurator applies settings from an XML configuration (EXM) file, stored only as a path,
 * to a DecodeAssembly instance and its Device. ApplySettings loads the file again on every call
 * and sends the parsed document to the symbology pass, the property pass, or both. Symbology
 * sections are read into a SymbologyConfigurator, changed and written back. Property keys and
 * command elements are mapped onto DecodeAssembly and Device members by reflection, with enum
 * values looked up by member name. Most bad input is reported as a DecodeException that names the
 * offending id or value.
 */
using System;
using System.Xml;
using System.Reflection;
using System.IO;


namespace MiveRix.Embedded.Decoding
{
    /// <summary>
    /// Wrapper Class for Configuring the Decode Assembly Using an EXM File
    /// </summary>
    internal class DecodeConfigurator : IDisposable
    {
        #region Locals

        /// <summary>
        /// The path given to the constructor is the only state the class keeps, and
        /// XmlDocument.Load reads from it each time ApplySettings runs.
        /// </summary>
        private readonly string m_ExmFilePathName;

        #endregion

        
        #region Constructor/Destructor


        /// <summary>
        /// Only stores the path. A missing or malformed file is not found here; it shows up later
        /// as the exception thrown by XmlDocument.Load inside ApplySettings.
        /// </summary>
        internal DecodeConfigurator(string l_ExmFilePathName)
        {
            try
            {
                m_ExmFilePathName = l_ExmFilePathName;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Runs the shared Dispose(bool) path, then stops the finalizer from running again for an
        /// object that has already been disposed.
        /// </summary>
        public void Dispose()
        {
          	try
		    {
			    Dispose(true); 
			    GC.SuppressFinalize(this); 
            }
	        catch (Exception)
            {
            	throw;
            }
        }

 
        /// <summary>
        /// The finalizer passes false so that Dispose(bool) can tell a finalizer call apart from an
        /// explicit Dispose.
        /// </summary>
        ~DecodeConfigurator()
        {
            Dispose(false);
        }


        /// <summary>
        /// Holds no resources at present, so both the Disposing true and false paths do nothing.
        /// Any cleanup added here must respect that flag.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            try
            {
                
            }
	        catch (Exception)
            {
            	throw;
            }
        }

        #endregion


        #region Public Function

        /// <summary>
        /// Applies Configuration Setting to Decode SDK
        /// </summary>
        /// <param name="oDecodeAssembly"></param>
        /// <param name="oSection"></param>
        public void ApplySettings(ref DecodeAssembly oDecodeAssembly, ExmDecodeSection oSection)
	    {
		    try
		    {
			    // A fresh document is parsed on each call, so changes made to the file between
			    // calls are picked up.
			    XmlDocument m_ExmXml = new XmlDocument();
			    // With a null resolver, Load does not fetch external resources such as DTDs or
			    // entities that the file points to.
			    m_ExmXml.XmlResolver = null;
			    m_ExmXml.Load(m_ExmFilePathName);

                // Any ExmDecodeSection value other than the three handled here does nothing after
                // the file has loaded.
                switch (oSection)
                {
                    case ExmDecodeSection.Property:
                        ApplyPropertySection (ref oDecodeAssembly, ref m_ExmXml);
                        break;
                    case ExmDecodeSection.Symbology:
                        ApplySymbologySection(ref oDecodeAssembly, ref m_ExmXml);
                        break;
                    // For Both, symbologies are applied before properties. An early return from
                    // the symbology pass (All enabled) still lets the property pass run
                    // afterwards.
                    case ExmDecodeSection.Both:
                        ApplySymbologySection(ref oDecodeAssembly, ref m_ExmXml);
                        ApplyPropertySection (ref oDecodeAssembly, ref m_ExmXml);
                        break;
                }
		    }
		    catch (Exception)
		    {
			    // A bare throw rethrows without resetting the original stack trace.
			    throw;
		    }

	    }

        #endregion


        #region Local Functions
              
        /// <summary>
        /// Applies All Property Configuration Settings to Decode SDK
        /// </summary>
        /// <param name="oDecodeAssembly"></param>
        /// <param name="oXmlDoc"></param>
        private void ApplyPropertySection(ref DecodeAssembly oDecodeAssembly, ref XmlDocument oXmlDoc)
        {
            try
            {
                PropertyInfo oProperty = null;
                FieldInfo    oField    = null;
                
                String    l_PropertyId;
                String    l_PropertyValue;


                ////////////////////////////////////////////////////////////////////////////////////////////
                //           Set Decode SDK Properties
                ////////////////////////////////////////////////////////////////////////////////////////////

                Type m_DecodeType = typeof(DecodeAssembly);
                // These are the public nested types of DecodeAssembly. SetProperty searches them
                // to turn a text value into a value of a nested enum-like type.
                Type[] m_DecodeSdkTypes = m_DecodeType.GetNestedTypes();

                // If this path matches nothing, the node is null and the loop below throws
                // NullReferenceException. This method does not convert that exception, unlike the
                // symbology pass.
                XmlNode oPropertyNode = oXmlDoc.SelectSingleNode("ConfigDoc/Section[@name='Property']/Section[@name='Decode']");

                // Every child of the Decode section must be an element, because the loop variable
                // casts each child node to XmlElement.
                foreach (XmlElement oConfigProperty in oPropertyNode.ChildNodes)
                {
                    // A Key element (matched in any case) sets a property. Any other element is
                    // treated as a command named by its id attribute and is handled in the
                    // branches below.
                    if (oConfigProperty.LocalName.ToUpper() == "KEY")
                    {
                        l_PropertyId    = oConfigProperty.GetAttribute("id");
                        l_PropertyValue = oConfigProperty.InnerText;
                        
                        // GetProperty with no binding flags matches only a public property whose
                        // name has the same case as the id.
                        if ((oProperty = typeof(DecodeAssembly).GetProperty(l_PropertyId)) == null) {
                            throw new DecodeException("'" + l_PropertyId + "' is NOT a Valid Decode SDK Property");
                        }

                        // SetProperty also writes back to oField, so this method's oField holds
                        // whatever field it last found.
                        SetProperty<DecodeAssembly>(ref oDecodeAssembly, ref m_DecodeSdkTypes, ref oProperty, ref l_PropertyId, ref l_PropertyValue, ref oField);
                                                                         
                    }
                    else
                    {
                /////    Gotta Handle Special Case Commands Here
                        String m_Id = oConfigProperty.GetAttribute("id");
                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  Set Decode Centering Window
                        ////////////////////////////////////////////////////////////////////////////////////////////

                        
                        if (m_Id.ToUpper() == "SETDECODECENTERINGWINDOW")
                        {
                            // The engine id is uppercased before the prefix tests, so those tests
                            // ignore case. The name attribute is matched exactly as written.
                            String m_Type = oDecodeAssembly.Device.Imager.EngineId.ToString().ToUpper();
                            String m_Name = oConfigProperty.GetAttribute("name");
                            Boolean m_Supported = false;

                            // Works as an allow-list. For example, a name that contains "5600" is
                            // supported only when the engine id starts with IMAGERN5. An
                            // unsupported pairing is skipped without any error and makes no call.
                            if (m_Name.IndexOf("4000") != -1)
                            {
                                if (m_Type.StartsWith("IMAGER4") || m_Type.StartsWith("IMAGERIT4"))
                                    m_Supported = true;
                            }

                            if (m_Name.IndexOf("5000") != -1 && m_Type.StartsWith("IMAGERIT5"))
                                m_Supported = true;
 
                            if (m_Name.IndexOf("5600") != -1 && m_Type.StartsWith("IMAGERN5"))
                                m_Supported = true;
 
                            
                            if (m_Supported){
                                // The nullable fields stay null until their child element appears,
                                // which lets the check below tell a missing value from a value of
                                // 0.
                                DecodeAssembly.SetupTypes? m_Setup  = null;
                                Boolean?            m_Enable = null;

                                int? m_WindowLeftX  = null;
                                int? m_WindowTopY   = null;
                                int m_WindowRightX  = 0;
                                int m_WindowBottomY = 0;
  
                                foreach (XmlElement oConfigPropertyTag in oConfigProperty.ChildNodes)
	                            {
                                    l_PropertyId	= oConfigPropertyTag.GetAttribute("id");
                                    l_PropertyValue = oConfigPropertyTag.InnerText;
        							
                                    try
                                    {
                                            // Child ids are matched in any case, and unknown ids
                                            // are ignored. Only a FormatException is turned into a
                                            // DecodeException; an OverflowException from an
                                            // out-of-range number passes through as it is.
                                            switch (l_PropertyId.ToLower())
                                            {
                                                case "setuptype":
                                                    // Enum members are static fields, so GetField finds
                                                    // a member by its exact name and GetValue(null)
                                                    // reads it without needing an instance.
                                                    if ((oField = typeof(DecodeAssembly.SetupTypes).GetField(l_PropertyValue)) == null)
                                                        throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for Decode Assembly Property '" + l_PropertyId + "'");
                                                    m_Setup = (DecodeAssembly.SetupTypes)  oField.GetValue(null);
                		                            break;
                                                case "enable":
                                                    m_Enable = Convert.ToBoolean(l_PropertyValue);
                                                    break;
                                                case "windowleftx":
                                                    m_WindowLeftX = Convert.ToInt32(l_PropertyValue);
                                                    break;
                                                case "windowtopy":
                                                    m_WindowTopY = Convert.ToInt32(l_PropertyValue);
                                                    break;
                                                case "windowrightx":
                                                    m_WindowRightX = Convert.ToInt32(l_PropertyValue);
                                                    break;
                                                case "windowbottomy":
                                                    m_WindowBottomY = Convert.ToInt32(l_PropertyValue);
                                                    break;
                                            }
                                        }catch (FormatException ){throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for Decode Assembly Property '" + l_PropertyId + "'");}
                                    
                                    
                                
                                }
                                // A right or bottom edge of 0 counts as not given, so both must be
                                // nonzero; left and top may be 0.
                                if (m_Setup == null  ||  
                                    m_Enable == null ||
                                    m_WindowLeftX == null ||
                                    m_WindowTopY == null ||
                                    m_WindowRightX == 0 ||
                                    m_WindowBottomY == 0){
                                    throw new DecodeException("Decode Centering Window Cannot Be Set.  Not All Parameters Have Been Specified.");
                                }
                                // The order setup, enable, window must match the order of the
                                // parameters of the invoked method.
                                Object[] t_Parameters    = new Object[3];
                                t_Parameters[0] = m_Setup;
                                t_Parameters[1] = m_Enable;
                                DecodeAssembly.CenteringWindow m_Window = new DecodeAssembly.CenteringWindow(m_WindowLeftX.Value, m_WindowTopY.Value, m_WindowRightX, m_WindowBottomY);

                                t_Parameters[2] = m_Window;
                                
                                MethodInfo oMethod    = null;
                                // The earlier comparison ignored case, but GetMethod uses the id
                                // exactly as written. For example, "setdecodecenteringwindow"
                                // passes the test above and then fails this lookup.
                                if ((oMethod = typeof(DecodeAssembly).GetMethod (m_Id))==null) {
                                    throw new DecodeException("'" + m_Id + "' is NOT a Valid Decode Assembly Centering Window Method");
                                } 
                                // Any exception thrown inside the invoked method comes out wrapped
                                // in a TargetInvocationException and is not converted here.
                                oMethod.Invoke (oDecodeAssembly, t_Parameters );   

                            }
                        }
                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  OCR
                        ////////////////////////////////////////////////////////////////////////////////////////////
 
                        else if (m_Id.ToUpper() == "SETOCR")
                        {
                            // All five children are required, even when the font is None.
                            SymbologyConfigurator.OCRFonts? m_Font = null;
                            // Strings stay null until their child appears. An element that is
                            // present but empty gives an empty string, which passes the check
                            // below.
                            String m_Pattern   = null;
                            String m_GroupG    = null;
                            String m_GroupH    = null;
                            String m_CheckChar = null;

                            foreach (XmlElement oConfigPropertyTag in oConfigProperty.ChildNodes)
                            {
                                l_PropertyId	= oConfigPropertyTag.GetAttribute("id");
								l_PropertyValue = oConfigPropertyTag.InnerText;
        							
                                try
                                {
                                        switch (l_PropertyId.ToLower())
                                        {
 
                                            case "ocrfont":
                                                if ((oField = typeof(SymbologyConfigurator.OCRFonts).GetField(l_PropertyValue)) == null)
                                                    throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for a Decode Assembly Property '" + l_PropertyId + "'");
                                                m_Font   = (SymbologyConfigurator.OCRFonts) oField.GetValue(null);
                                                break;
                                            case "pattern":
                                                m_Pattern = l_PropertyValue;
                                                break;
                                            case "groupg":
                                                m_GroupG = l_PropertyValue;
                                                break;
                                            case "grouph":
                                                m_GroupH = l_PropertyValue;
                                                break;
                                            case "checkchar":
                                                m_CheckChar = l_PropertyValue;
                                                break;
                                        }
                                    }catch (FormatException){throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for a Decode Assembly Property '" + l_PropertyId + "'");}
                                
                                
                            }
                            
                            if (m_Font  == null||
                                m_Pattern == null||
                                m_GroupG == null||
                                m_GroupH == null||
                                m_CheckChar == null){
                                throw new DecodeException("Decode OCR Cannot Be Set.  Not All Parameters Have Been Specified.");
                            }
                            // A None font makes no call at all, so the decoder keeps whatever
                            // OCR state it already had.
                            if (m_Font != SymbologyConfigurator.OCRFonts.None){
                                // The order font, pattern, group G, group H, check character must
                                // match the method's signature.
                                Object[]     t_Parameters    = new Object[5];
                                t_Parameters[0] = m_Font;
                                t_Parameters[1] = m_Pattern;
                                t_Parameters[2] = m_GroupG;
                                t_Parameters[3] = m_GroupH;
                                t_Parameters[4] = m_CheckChar;
                                
                                MethodInfo oMethod    = null;
                                if ((oMethod = typeof(DecodeAssembly).GetMethod (m_Id))==null) {
                                    throw new DecodeException("'" + m_Id + "' is NOT a Valid Decode Assembly OCR Method");
                                } 
                                oMethod.Invoke (oDecodeAssembly, t_Parameters );  
                            }


                        }
                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  OCR Templates
                        ////////////////////////////////////////////////////////////////////////////////////////////
 
                        else if (m_Id.ToUpper() == "SETOCRTEMPLATES")
                        {
                            // Only the ocrtemplates child is read, and other children are ignored.
                            // If several are given, the last one wins.
                            SymbologyConfigurator.OCRTemplates? m_OCRTemplate = null;

                            foreach (XmlElement oConfigPropertyTag in oConfigProperty.ChildNodes)
                            {
                                l_PropertyId	= oConfigPropertyTag.GetAttribute("id");
								l_PropertyValue = oConfigPropertyTag.InnerText;
								        							
                                switch (l_PropertyId.ToLower())
                                {
                                    case "ocrtemplates":
                                        if ((oField = typeof(SymbologyConfigurator.OCRTemplates).GetField(l_PropertyValue)) == null)
                                            throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for a Decode Assembly Property '" + l_PropertyId + "'");
                                        m_OCRTemplate = (SymbologyConfigurator.OCRTemplates) oField.GetValue(null);

                                        break;
                                }
                           }
                            
                            if (m_OCRTemplate == null)
                            {
                                throw new DecodeException("Decode OCR Cannot Be Set.  Not All Parameters Have Been Specified.");
                            }

                            Object[]     t_Parameters = new Object[1];
                            t_Parameters[0] = m_OCRTemplate;
                                
                            MethodInfo oMethod    = null;
                            if ((oMethod = typeof(DecodeAssembly).GetMethod (m_Id)) == null) {
                                throw new DecodeException("'" + m_Id + "' is NOT a Valid Decode Assembly OCR Method");
                            } 
                            oMethod.Invoke (oDecodeAssembly, t_Parameters );  


                        }
                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  User OCR Template
                        ////////////////////////////////////////////////////////////////////////////////////////////
                        else if (m_Id.ToUpper() == "SETOCRUSERTEMPLATE")
                        {
                            SymbologyConfigurator.OCREnableModes? m_Enable = null;
                            // The array is allocated before the loop so the template bytes can go
                            // straight into slot 1. Slot 0 is filled only after both values pass
                            // the check.
                            Object[] t_Parameters    = new Object[2];
                         
                            foreach (XmlElement oConfigPropertyTag in oConfigProperty.ChildNodes)
                            {
                                l_PropertyId	= oConfigPropertyTag.GetAttribute("id");
                                l_PropertyValue = oConfigPropertyTag.InnerText;
                               
                                switch (l_PropertyId.ToLower())
                                {
                                    case "ocrmode":
                                        if ((oField = typeof(SymbologyConfigurator.OCREnableModes).GetField(l_PropertyValue)) == null)
                                            throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for a Decode Assembly Property '" + l_PropertyId + "'");
                                        m_Enable = (SymbologyConfigurator.OCREnableModes) oField.GetValue(null);
                                        break;
            
                                    case "template":
                                    {
                                        char[] m_Delimiter                       = {',', ' '};
					                    // Split keeps empty entries, so values must be separated
					                    // by exactly one comma or space. In "1, 2" the comma
					                    // followed by a space yields an empty entry, and
					                    // converting that entry fails.
					                    String []m_TemplateComponents   = l_PropertyValue.Split (m_Delimiter);
                                        Byte[] t_Template = new Byte [m_TemplateComponents.Length];

        			                    for(int t_Index = 0; t_Index < m_TemplateComponents.Length; t_Index++)
	                                    {
                                            // Each entry is parsed as Int32 and then narrowed to a
                                            // byte. For example, "12,255" gives {12, 255}, while
                                            // "256" makes Convert.ToByte throw OverflowException.
                                            t_Template.SetValue(Convert.ToByte(Convert.ToInt32(m_TemplateComponents[t_Index])), t_Index);
                                        }
                                        t_Parameters[1] = t_Template;  
                                        break;
                                    }
                                    
                                }
                            }
                            
                            if (m_Enable == null || t_Parameters[1] == null)
                            {
                                throw new DecodeException("Decode OCR Cannot Be Set.  Not All Parameters Have Been Specified.");
                            }
                            t_Parameters[0] = m_Enable; 
                            

                            MethodInfo oMethod    = null;
                            if ((oMethod = typeof(DecodeAssembly).GetMethod (m_Id))==null) {
                                throw new DecodeException("'" + m_Id + "' is NOT a Valid Decode Assembly OCR Method");
                            } 
                            oMethod.Invoke (oDecodeAssembly, t_Parameters );   
                        }

                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  Enable Postal
                        ////////////////////////////////////////////////////////////////////////////////////////////

                        else if (m_Id.ToUpper() == "ENABLEPOSTAL")
                        {
                            
                            // The symbology name must be a Symbologies member name. The code does
                            // not restrict it to postal types; it relies on EnableSymbology to
                            // reject unsuitable values.
                            SymbologyConfigurator.Symbologies? m_Postal = null;

                            foreach (XmlElement oConfigPropertyTag in oConfigProperty.ChildNodes)
                            {
                                l_PropertyId	= oConfigPropertyTag.GetAttribute("id");
								l_PropertyValue = oConfigPropertyTag.InnerText;
								        							
                                switch (l_PropertyId.ToLower())
                                {
                                    case "symbology":
                                        if ((oField = typeof(SymbologyConfigurator.Symbologies).GetField(l_PropertyValue)) == null)
                                            throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for a Decode Assembly Property '" + l_PropertyId + "'");
                                        m_Postal = (SymbologyConfigurator.Symbologies) oField.GetValue(null);
                                        break;
                                }
                            }

                            if (m_Postal == null)
                            {
                                throw new DecodeException("Postal Symbology Cannot Be Set.  Not All Parameters Have Been Specified.");
                            }

                            try
                            {
                                // Any exception from EnableSymbology is replaced by a
                                // DecodeException that names the symbology.
                                oDecodeAssembly.EnableSymbology ((SymbologyConfigurator.Symbologies)m_Postal, true);          
                            }
                            catch{
                                throw new DecodeException("'" + m_Postal + "' is NOT a Valid Type for Postal Symbology");
                            }


                        }

                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  Exposure Settings
                        ////////////////////////////////////////////////////////////////////////////////////////////
                        else if (m_Id.ToUpper() == "SETEXPOSURESETTINGS")
                        {
                            // Each child is a separate setting, so the method is looked up and
                            // invoked once per child. An empty element makes no calls, and
                            // settings before a failing child stay applied.
                            foreach (XmlElement oConfigPropertyTag in oConfigProperty.ChildNodes)
                            {
                                l_PropertyId	= oConfigPropertyTag.GetAttribute("id");
                                l_PropertyValue = oConfigPropertyTag.InnerText;
                                Object[]     t_Parameters    = new Object[2];
            					
                                // The child's id, not its text, selects the ExposureSettings
                                // member. The text must be an Int32.
                                if ((oField = typeof(DecodeAssembly.ExposureSettings).GetField(l_PropertyId)) == null)
                                    throw new DecodeException("'" + l_PropertyId + "' is NOT a Valid Exposure Setting");
                                t_Parameters[0] = oField.GetValue(null);

							    try   {t_Parameters[1] = Convert.ToInt32(l_PropertyValue);}
						        catch {throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid Type for Exposure Settings '" + l_PropertyId + "'");}
							        
                                MethodInfo oMethod    = null;
                                if ((oMethod = typeof(DecodeAssembly).GetMethod (m_Id))==null) {
                                    throw new DecodeException("'" + m_Id + "' is NOT a Valid Decode Assembly Method");
                                } 
                            
							    try   {oMethod.Invoke (oDecodeAssembly, t_Parameters );}
						        catch {throw new DecodeException("Unable to Set Exposure Setting: " + l_PropertyId);}

							                    
                            }
                       }

                        ////////////////////////////////////////////////////////////////////////////////////////////
                        //  FAIL
                        ////////////////////////////////////////////////////////////////////////////////////////////

                        else
                        {
                            // Every element in the Decode section that is not a Key must be one of
                            // the six commands above. Otherwise the whole pass stops here, and the
                            // Device section below is never reached.
                            throw new DecodeException("'" + m_Id + "' is NOT a Valid Decode Assembly Method");
                        }
                    
                    }
                }

                
                ////////////////////////////////////////////////////////////////////////////////////////////
                //           Set Decode SDK Device Properties
                ////////////////////////////////////////////////////////////////////////////////////////////

                Type dDevice = typeof (MiveRix.Embedded.Hardware.Device);

                // The array is reused so that SetProperty resolves enum-like values against
                // Device's own nested types instead of those of DecodeAssembly.
                m_DecodeSdkTypes = dDevice.GetNestedTypes();

                XmlNode oDevicePropertyNode = oXmlDoc.SelectSingleNode("ConfigDoc/Section[@name='Property']/Section[@name='Device']");

                // Unlike the Decode section, elements here that are not Key elements are skipped
                // silently.
                foreach (XmlElement oConfigProperty in oDevicePropertyNode.ChildNodes)
                {
                    if (oConfigProperty.LocalName.ToUpper() == "KEY")
                    {
                        l_PropertyId    = oConfigProperty.GetAttribute("id");
                        l_PropertyValue = oConfigProperty.InnerText;
                        
                        if ((oProperty = typeof(MiveRix.Embedded.Hardware.Device).GetProperty(l_PropertyId)) == null) {
                            throw new DecodeException("'" + l_PropertyId + "' is NOT a Valid Decode SDK Device Property");
                        }

                        // The same reflection path as the Decode keys, with the property looked up
                        // on Device and set on the assembly's Device member.
                        SetProperty<MiveRix.Embedded.Hardware.Device>(ref oDecodeAssembly.Device, ref m_DecodeSdkTypes, ref oProperty, ref l_PropertyId, ref l_PropertyValue, ref oField);
                    }
                }
            }
            catch (Exception )
            {
                throw;
            }
        }



        /// <summary>
        /// Applies All Symbology Configuration Settings to the Decode SDK
        /// </summary>
        /// <param name="oDecodeAssembly"></param>
        /// <param name="oXmlDoc"></param>
        private void ApplySymbologySection(ref DecodeAssembly oDecodeAssembly, ref XmlDocument oXmlDoc)
        {
            try
            {
                PropertyInfo oProperty = null;
                FieldInfo    oField    = null;
                
                SymbologyConfigurator oSymbology;
                String    l_PropertyId;
                String    l_PropertyValue;
                bool      l_FlagValues;

                // Each child of the Symbology section describes one symbology. If the section or a
                // child's id attribute is missing, the resulting NullReferenceException is
                // reported as "Improper EXM File".
                XmlNode oSymbologyNode = oXmlDoc.SelectSingleNode("ConfigDoc/Section[@name='Symbology']");

                foreach (XmlNode oConfigSection in oSymbologyNode.ChildNodes)
                {
       
                        // Attributes is null for nodes such as comments, so such a node also ends
                        // up as the "Improper EXM File" error.
                        String m_Symbology   = oConfigSection.Attributes.GetNamedItem("id").Value.Trim();

                        // The trimmed id must exactly match a Symbologies member name, including
                        // case. The field is kept and used below to build the configurator.
                        if ((oField = typeof(SymbologyConfigurator.Symbologies).GetField(m_Symbology)) == null) {
                            throw new DecodeException("'" + m_Symbology + "' is NOT a Valid Decode SDK Symbology");
                        }

                        // The All section only looks at a child with gr "flag" and id "Enable";
                        // other children are ignored.
                        if (m_Symbology == "All")
                        {
                            foreach (XmlElement oConfigPropertyValue in oConfigSection.ChildNodes)
                            {
                                l_PropertyId	= oConfigPropertyValue.GetAttribute("id");
                                l_PropertyValue = oConfigPropertyValue.InnerText;
        						
                                String group = oConfigPropertyValue.GetAttribute("gr");

                                if (group.ToLower() == "flag" && l_PropertyId == "Enable")
                                {
                                    try
                                    {
                                        // True returns from the whole method, so any symbology
                                        // sections listed after All are not applied. False
                                        // disables every symbology and processing moves on to the
                                        // sections that follow.
                                        oDecodeAssembly.EnableSymbology(SymbologyConfigurator.Symbologies.All, Convert.ToBoolean(oConfigPropertyValue.InnerText));
                                        //If this== true, the for loop can be ended now.
                                        if (Convert.ToBoolean(oConfigPropertyValue.InnerText))                             
                                            return;
                                                                           
                                    }
                                    catch {
                                        // This catch-all also covers text that is not a boolean,
                                        // which is why only the value appears in the message.
                                        throw new DecodeException("'" + oConfigPropertyValue.InnerText + "' is NOT a Valid Type for Decode SDK Symbology 'All'");
                                    }
                                }
                            }
                            continue;
                        }
                try
                {
                        oSymbology = new SymbologyConfigurator((SymbologyConfigurator.Symbologies)oField.GetValue(null));
                }
                catch (DecodeException)
                {
                    //In case the Symbologies were't defined in the .exm file
                    continue;

                }
                        // Current settings are loaded first, so range properties not listed in the
                        // file keep their present values.
                        oSymbology.ReadConfig(DecodeAssembly.SetupTypes.Current);
                
                        // Flags are rebuilt from scratch. Any flag not listed as true ends up
                        // cleared. For example, Enable=true with another flag false leaves only
                        // Enable set.
                        oSymbology.Flags = 0;


                        foreach (XmlElement oConfigPropertyValue in oConfigSection.ChildNodes)
                        {
                            // GetAttribute returns an empty string when the attribute is missing,
                            // so a child without gr is treated as a range property.
                            if (oConfigPropertyValue.GetAttribute("gr").ToLower() == "flag")
                            {
                                string symFlagName = oConfigPropertyValue.GetAttribute("id");
                                try
                                {
                                    l_FlagValues = Convert.ToBoolean(oConfigPropertyValue.InnerText);
                                }
                                catch (FormatException )
                                {
                                    throw new DecodeException("'" + oConfigPropertyValue.InnerText + "' is NOT a Valid Type for Decode SDK Symbology Flag '" + symFlagName + "'");
                                }

                                // The flag name is checked even when its value is false, so a
                                // misspelled flag is an error rather than being ignored.
                                if ((oField = typeof(SymbologyConfigurator.SymbologyFlags).GetField(symFlagName)) == null)
                                {
                                    throw new DecodeException("'" + symFlagName + "' is NOT a Valid Flag for Decode SDK Symbology '" + oSymbology.Symbology.ToString() + "'");
                                }

                                if (l_FlagValues)
                                {
                                    // True flags are ORed into the set, so the order of the
                                    // children does not matter.
                                    oSymbology.Flags |= (SymbologyConfigurator.SymbologyFlags)oField.GetValue(null);
                                }

                            }
                            else
                            {
                                l_PropertyId	= oConfigPropertyValue.GetAttribute("id");
								l_PropertyValue = oConfigPropertyValue.InnerText;
        							
                                if ((oProperty = typeof(SymbologyConfigurator).GetProperty(l_PropertyId)) == null) {
                                    throw new DecodeException("'" + l_PropertyId + "' is NOT a Valid Range Property for Decode SDK Symbology '" + oSymbology.Symbology.ToString() + "'");
                                }
                                try
                                {
                                    // Range properties are always set as Int32. A conversion error
                                    // or a failing setter both become the range-value error below.
                                    oProperty.SetValue(oSymbology, Convert.ToInt32(l_PropertyValue), null);
                                }
                                catch {
                                    throw new DecodeException("'" + l_PropertyValue + "' is NOT a Valid '" + l_PropertyId + "' Range Value for Decode SDK Symbology '" + oSymbology.Symbology.ToString() + "'");
                                }
                            }
   
                            
                        }

                        // Changes take effect only when written here. The configurator is disposed
                        // before the next section is read.
                        oSymbology.WriteConfig();
                        oSymbology.Dispose();
                }
            }
            catch (NullReferenceException)
            {
                throw new DecodeException("Improper EXM File");
            }
            catch (Exception )
            {
                throw;
            }

            
        }


        /// <summary>
        /// Sets a SDK Property in a Decode SDK Class
        /// </summary>
        /// <param name="oInterface"></param>
        /// <param name="oDecodeSdkTypes"></param>
        /// <param name="oProperty"></param>
        /// <param name="l_PropertyId"></param>
        /// <param name="l_PropertyValue"></param>
        /// <param name="oField"></param>
        private void SetProperty<T> (ref T oInterface, ref Type[] oDecodeSdkTypes, ref PropertyInfo oProperty, ref String l_PropertyId, ref String l_PropertyValue, ref FieldInfo oField)
        {
            try
            {
                // System types are handled by name, and only Boolean, Int32 and String. A property
                // of any other System type, such as Double, is left unset without an error.
                if (oProperty.PropertyType.Namespace.ToLower() == "system")
                {
                    switch(oProperty.PropertyType.Name.ToLower())
                    {
                        case "boolean":
                            oProperty.SetValue(oInterface, Convert.ToBoolean(l_PropertyValue), null);
                            break;

                        case "int32":
                            oProperty.SetValue(oInterface, Convert.ToInt32(l_PropertyValue), null);
                            break;

                        case "string":
                            oProperty.SetValue(oInterface, l_PropertyValue, null);
                            break;
                        
                    }

                
                }
                else{

                    // Other property types are matched by full name against the nested types
                    // passed in. If none matches, nothing is set and no error is raised.
                    foreach (Type t_SdkType in oDecodeSdkTypes) {
                        if (t_SdkType.FullName == oProperty.PropertyType.FullName)  {
                            // The text must be a field name of the matched type. For example, a
                            // SetupTypes property with the text "Current" gets SetupTypes.Current.
                            // An unknown name makes GetField return null, so the next line throws.
                            oField = t_SdkType.GetField(l_PropertyValue);
                            oProperty.SetValue(oInterface, oField.GetValue(null), null);
                            break;
                        }
                    }
                }
            }
            catch{
                // Every failure, from conversion, lookup or the property setter, is reported as a
                // single DecodeException that gives the id and the value.
                throw new DecodeException ("Error Setting Decode SDK Property '" + l_PropertyId + "' = " + "'" + l_PropertyValue + "'");
            }
        }

        #endregion

      

    }

}
