using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Dorbevio.API.Utilities.Utility.Serializer;
using Dorbevio.SilaPrinciples.Contracts;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Dorbevio.SilaPrinciples.Contracts.Contracts;
using Dorbevio.SilaPrinciples.Contracts.Properties;

namespace Dorbevio.SilaPrinciples.Contracts
{
    public class EventReceiverClientProxy :
        ClientBase<IEventReceiver>, IEventReceiver
    {
        public EventReceiverClientProxy(EndpointAddress remoteAddress)
            : base(new BasicHttpBinding(), remoteAddress)
        {
        }

        public EventReceiverClientProxy(string endpointConfigurationName)
            :
                base(endpointConfigurationName)
        {
        }

        public EventReceiverClientProxy(string endpointConfigurationName, string remoteAddress)
            :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public EventReceiverClientProxy(string endpointConfigurationName, EndpointAddress remoteAddress)
            :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public EventReceiverClientProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public SiLAReturnValue DataEvent(Int32 requestId, ResponseData dataValue)
        {
            string dataValueString = XmlSerializerEx.Serialize(dataValue);
            return DataEvent(requestId, dataValueString);
        }

        public SiLAReturnValue DataEvent(Int32 requestId, string dataValue)
        {
            return Channel.DataEvent(requestId, dataValue);
        }

        public SiLAReturnValue ErrorEvent(Int32 requestId, SiLAReturnValue returnValue, ref ContinuationTask continuationTask)
        {
            string continuationTaskString;
            continuationTaskString = XmlSerializerEx.Serialize(continuationTask);
            SiLAReturnValue ret;
            ret = ErrorEvent(requestId, returnValue, ref continuationTaskString);
            continuationTask = (ContinuationTask)XmlSerializerEx.Deserialize(continuationTaskString, typeof(ContinuationTask));
            return ret;
        }

        public SiLAReturnValue ErrorEvent(Int32 requestId, SiLAReturnValue returnValue, ref string continuationTask)
        {
            return Channel.ErrorEvent(requestId, returnValue, ref continuationTask);
        }

        public SiLAReturnValue ResponseEvent(Int32 requestId, SiLAReturnValue returnValue, ResponseData responseData)
        {
            string responseDataString = XmlSerializerEx.Serialize(responseData);
            return ResponseEvent(requestId, returnValue, responseDataString);
        }

        public SiLAReturnValue ResponseEvent(Int32 requestId, SiLAReturnValue returnValue, string responseData)
        {
            return Channel.ResponseEvent(requestId, returnValue, responseData);
        }

        public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, StatusEvent eventDecription)
        {
            return StatusEvent(deviceId, returnValue, XmlSerializerEx.Serialize(eventDecription));

        }

        public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDecription)
        {
            return Channel.StatusEvent(deviceId, returnValue, eventDecription);
        }
    }
}

namespace Dorbevio.SilaPrinciples.Contracts.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (((object)(resourceMan)) == null)
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Dorbevio.SilaPrinciples.Contracts.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string InvalidResultReceived
        {
            get
            {
                return ResourceManager.GetString("InvalidResultReceived", resourceCulture);
            }
        }

        public static string SystemShutDownError
        {
            get
            {
                return ResourceManager.GetString("SystemShutDownError", resourceCulture);
            }
        }

        public static string TaskAbortText
        {
            get
            {
                return ResourceManager.GetString("TaskAbortText", resourceCulture);
            }
        }

        public static string TaskAbortTitle
        {
            get
            {
                return ResourceManager.GetString("TaskAbortTitle", resourceCulture);
            }
        }

        public static string TaskCancelTitle
        {
            get
            {
                return ResourceManager.GetString("TaskCancelTitle", resourceCulture);
            }
        }

        public static string TaskContinueTitle
        {
            get
            {
                return ResourceManager.GetString("TaskContinueTitle", resourceCulture);
            }
        }

        public static string TaskIgnoreText
        {
            get
            {
                return ResourceManager.GetString("TaskIgnoreText", resourceCulture);
            }
        }

        public static string TaskIgnoreTitle
        {
            get
            {
                return ResourceManager.GetString("TaskIgnoreTitle", resourceCulture);
            }
        }

        public static string TaskRepeatText
        {
            get
            {
                return ResourceManager.GetString("TaskRepeatText", resourceCulture);
            }
        }

        public static string TaskRepeatTitle
        {
            get
            {
                return ResourceManager.GetString("TaskRepeatTitle", resourceCulture);
            }
        }

        public static string TaskRetryTitle
        {
            get
            {
                return ResourceManager.GetString("TaskRetryTitle", resourceCulture);
            }
        }

        public static string TaskSkipTitle
        {
            get
            {
                return ResourceManager.GetString("TaskSkipTitle", resourceCulture);
            }
        }
    }
}
