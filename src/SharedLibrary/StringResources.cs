/*
 * Builds the fixed English log and response texts for the processor services. Methods splice their
 * arguments into a template with string.Format, and properties return constant texts. Each name
 * starts with the service and class that use the text. Some texts are matched word for word by the
 * service tests, so changing their wording breaks those checks.
 */
namespace MideVio.Neo.SharedLibrary
{
    /// <summary>
    /// Processor servislerinin log ve cevap metinleri
    /// </summary>
    public static class StringResources
    {
        public static string NeoProcessors_Service_OnStart(string serviceName)
        {
            return string.Format("Service {0} is starting.", serviceName);
        }

        public static string NeoProcessors_Service_OnStop(string serviceName)
        {
            // With serviceName NeoInfoRequestProcessor this gives "Service NeoInfoRequestProcessor
            // is stopping.", the exact line ServiceTests looks for in the service's output.
            return string.Format("Service {0} is stopping.", serviceName);
        }

        public static string NeoProcessors_Service_WillBeStopped(string serviceName)
        {
            return string.Format("Service {0} will be stopped.", serviceName);
        }

        /// <summary>
        /// defaultInterval is spliced in as text, so the caller chooses how it is written.
        /// </summary>
        public static string NeoProcessors_Service_InvalidConfigDataTimerInterval(string key, string defaultInterval)
        {
            // With the value 15000 the text contains "default interval of 15000 ms is used", the
            // phrase ServiceTests searches the event log for.
            return string.Format("Configuration value {0} is missing or invalid; the default interval of {1} ms is used.", key, defaultInterval);
        }

        public static string NeoInfoRequestProcessor_ProcessController_MissingQueuePathConfigData
        {
            get { return "A queue path is missing from the configuration."; }
        }

        public static string NeoInfoRequestProcessor_ProcessController_InfoReqMsgRead
        {
            get { return "Info request message read from the info queue."; }
        }

        public static string NeoInfoRequestProcessor_ProcessController_InfoReqMsgReadError(string queuePath, string error)
        {
            // queuePath and error fill the placeholders in order. A null error leaves the text
            // after the colon empty, because string.Format writes null arguments as empty strings.
            return string.Format("Error reading an info request from queue {0}: {1}", queuePath, error);
        }

        public static string NeoInfoRequestProcessor_ProcessController_MsgProcessStarting
        {
            get { return "Processing of the info request is starting."; }
        }

        public static string NeoInfoRequestProcessor_ProcessController_MsgProcessCompleted
        {
            get { return "Processing of the info request is completed."; }
        }

        public static string NeoInfoRequestProcessor_ProcessController_ResponseMsgSent(string description, string responseId, string correlationId)
        {
            // The description is wrapped in literal double quotes. For example, description "The
            // request has been processed." with Id a and CorrelationId b gives: Response "The
            // request has been processed." sent with Id a and CorrelationId b.
            return string.Format("Response \"{0}\" sent with Id {1} and CorrelationId {2}.", description, responseId, correlationId);
        }

        public static string NeoInfoRequestProcessor_ProcessController_InfoReqMsgProcessError(string error)
        {
            return string.Format("Error processing the info request: {0}", error);
        }

        public static string NeoInfoRequestProcessor_InfoRequestProcessor_NullQueueName
        {
            get { return "The plan request and process queue paths must be given."; }
        }

        public static string NeoInfoRequestProcessor_InfoRequestProcessor_MsgSearchError(string queuePath, string error)
        {
            return string.Format("Error searching for the message in queue {0}: {1}", queuePath, error);
        }

        /// <summary>
        /// The four ResponseDescriptionIR texts pair by name with the Waiting, Processing,
        /// Processed and Unknown values of ResponseType.
        /// </summary>
        public static string NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRWaiting
        {
            get { return "The request is waiting in the plan request queue."; }
        }

        public static string NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRProcessing
        {
            get { return "The request is being processed."; }
        }

        public static string NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRProcessed
        {
            get { return "The request has been processed."; }
        }

        public static string NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRUnknown
        {
            get { return "The request is unknown."; }
        }
    }
}
