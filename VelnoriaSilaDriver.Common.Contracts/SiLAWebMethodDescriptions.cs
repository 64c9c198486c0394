/*
 * Holds the XML command descriptions that the contract's WsdlDocumentation attributes reference,
 * one for each device-specific operation. Each value is built by concatenating string literals,
 * which the compiler folds into a single constant, so it is valid as an attribute argument. Every
 * description has the same shape: a SiLACommandDescription root with isCommonCommand and an ISO
 * 8601 estimatedDuration, a Summary, Parameter elements for the arguments, and a Response element.
 */
namespace VelnoriaSilaDriver.Common.Contracts
{
    /// <summary>
    /// The class is static and holds only constants, so it has no state. Const values are copied
    /// into the code that uses them at compile time, so other assemblies keep the old text until
    /// they are rebuilt.
    /// </summary>
    public static class SiLAWebMethodDescriptions
    {
        /// <summary>
        /// The requestId range runs from minValue 1 to maxValue 2147483647, which is int.MaxValue,
        /// so any positive int is accepted. estimatedDuration PT10S is the ISO 8601 form for ten
        /// seconds. The Response declares parameterSetCount 0, which describes an empty reply.
        /// </summary>
        public const string PrepareForInputDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT10S\"" +
                                                   "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                                                   "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\">" +
                                                   "<Summary>This command prepares the device for a chip input.</Summary>" +
                                                   "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call.</Parameter>" +
                                                   "<Parameter name=\"lockId\"><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter>" +
                                                   "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response>" +
                                                   "</SiLACommandDescription>";

        /// <summary>
        /// Matches PrepareForInputDescription except for the Summary text and the Description,
        /// which has no leading space inside its i element.
        /// </summary>
        public const string PrepareForOutputDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT10S\"" +
                                         "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                                         "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\">" +
                                         "<Summary>This command prepares the device for a chip output.</Summary>" +
                                         "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call.</Parameter>" +
                                         "<Parameter name=\"lockId\"><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter>" +
                                         "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>Empty response.</i></Description></Response>" +
                                         "</SiLACommandDescription>";

        /// <summary>
        /// This is the only description that calls one of its parameters optional. A null barcode
        /// leaves reading the barcode to the device, which fits the null default on LoadIfc in the
        /// contract and the proxy.
        /// </summary>
        public const string LoadIfcDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT10S\"" +
                                             "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                                             "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\">" +
                                             "<Summary>This command loads a chip into the device.</Summary>" +
                                             "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call.</Parameter>" +
                                             "<Parameter name=\"lockId\"><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter>" +
                                             "<Parameter name=\"barcode\"><b>barcode</b> optional parameter to identify the chip that was inserted by the command. If parameter is null, the device will read the barcode itself.</Parameter>" +
                                             "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>Empty response.</i></Description></Response>" +
                                             "</SiLACommandDescription>";

        /// <summary>
        /// The extra Parameter describes shouldIfcPresentAtStart as whether a chip is expected in
        /// the shuttle when the command runs. The proxy forwards this bool unchanged.
        /// </summary>
        public const string RetractShuttleDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT10S\"" +
                                                    "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                                                    "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\">" +
                                                    "<Summary>This command retracts the shuttle from the device.</Summary>" +
                                                    "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call.</Parameter>" +
                                                    "<Parameter name=\"lockId\"><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter>" +
                                                    "<Parameter name=\"shouldIfcPresentAtStart\"><b>shouldIfcPresentAtStart</b> parameter identifies if a chip should be present in the shuttle when executing this command.</Parameter>" +
                                                    "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>Empty response.</i></Description></Response>" +
                                                    "</SiLACommandDescription>";

        /// <summary>
        /// methodName names the method to run on the device. No allowed values are listed here, so
        /// the device side decides which names are valid.
        /// </summary>
        public const string ExecuteMethodDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT10S\"" +
                                                   "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                                                   "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\">" +
                                                   "<Summary>This command executes a method on the device.</Summary>" +
                                                   "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call.</Parameter>" +
                                                   "<Parameter name=\"lockId\"><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter>" +
                                                   "<Parameter name=\"methodName\"><b>methodName</b> parameter identifies the name of the method to run on the device.</Parameter>" +
                                                   "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>Empty response.</i></Description></Response>" +
                                                   "</SiLACommandDescription>";

        /// <summary>
        /// The Response Description names three string values: instrument status, interface plate
        /// status and IFC status. Anyone reading the reply should expect those three fields.
        /// </summary>
        public const string GetDeviceStatusDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT10S\"" +
                                                         "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                                                         "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\">" +
                                                         "<Summary>This command returns the status of the device.</Summary>" +
                                                         "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call.</Parameter>" +
                                                         "<Parameter name=\"lockId\"><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter>" +
                                                         "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>The Parameterset contains three parameters: \"Instrument Status\" as string type, \"Interface plate status\" as string type and \"IFC status\" as string type.</i></Description></Response>" +
                                                         "</SiLACommandDescription>";

        /// <summary>
        /// This description uses estimatedDuration PT0S, zero seconds, instead of the ten seconds
        /// used above. Its Parameter names the argument paramsXML and holds an empty ParameterSet
        /// element, where the expected parameter layout would appear.
        /// </summary>
        public const string SetParametersDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\" " +
                                                       "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                                       "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\"> " +
                                                       "<Summary>This command is used to send new parameter values to the device.</Summary> " +
                                                       "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\">This parameter is the unique identification of this command call.</Parameter> " +
                                                       "<Parameter name=\"lockId\">This parameter is the identification of the PMS, which has locked the device.</Parameter> " +
                                                       "<Parameter name=\"paramsXML\">The xml Document of paramsXML is formatted as stated in the ParameterSet tag.<ParameterSet></ParameterSet></Parameter>" +
                                                       "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>Empty response.</i></Description></Response>" +
                                                       "</SiLACommandDescription>";

        /// <summary>
        /// The Summary describes reading out all wells of an IFC, yet the Response declares
        /// parameterSetCount 0 and an empty response. The description therefore promises no well
        /// data in the reply itself.
        /// </summary>
        public const string ReadPlateDescription = "<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\" " +
                                                       "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                                       "xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\"> " +
                                                       "<Summary>This command is used to readout all wells out of an IFC.</Summary> " +
                                                       "<Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\">This parameter is the unique identification of this command call.</Parameter> " +
                                                       "<Parameter name=\"lockId\">This parameter is the identification of the PMS, which has locked the device.</Parameter> " +
                                                       "<Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i>Empty response.</i></Description></Response>" +
                                                       "</SiLACommandDescription>";
    }
}
