using System;
using System.Configuration;
using System.Messaging;
using MideVio.Neo.QueueMessage;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MideVio.Neo.SharedLibrary;
using MessageType = MideVio.Neo.QueueMessage.MessageType;

namespace MideVio.Neo.InfoRequestProcessor
{
    /// <summary>
    /// Durum sorgulama (info) isteklerini işler
    /// </summary>
    public class InfoProcessManager
    {
        /// <summary>Kuyruktakı bir mesajı ararken default timeout değeri (sn) </summary>
        private const int NUMBER_OF_SECONDS_TO_WAIT_FOR_MSG = 2;

        #region Private Fields

        /// <summary>Plan request kuyruğunun yolu</summary>
        private string planRequestQueuePath;

        /// <summary>Process kuyruğunun yolu</summary>
        private string processQueuePath;

        /// <summary>Process kuyruğunun journal (geçmiş) kuyruğunun yolu</summary>
        private string processJournalQueuePath;

        /// <summary>Log dosyalarının yazılacağı yol</summary>
        private string logFilePath = null;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Plan request kuyruğu yolu, process kuyruğu yolu ve log dosyasının adı ile info manager oluşturur
        /// </summary>
        /// <param name="planRequestQueuePath">Plan request kuyruğunun yolu</param>
        /// <param name="processQueuePath">İzleme altıdaki VISIS sunucusunda bulunan process kuyruğunun yolu</param>
        /// <param name="logFilePath">Log dosyalarının yazılacağı yol</param>
        public InfoProcessManager(string planRequestQueuePath, string processQueuePath, string logFilePath)
        {
            // Process dizinini set et
            this.planRequestQueuePath = planRequestQueuePath;
            this.processQueuePath = processQueuePath;

            // Checked before the journal path is derived, because appending the suffix to a null
            // path would give just ";JOURNAL" instead of failing.
            if ((planRequestQueuePath == null) || (processQueuePath == null))
                throw new ArgumentNullException(StringResources.NeoInfoRequestProcessor_InfoRequestProcessor_NullQueueName);

            // Geçmiş plan kuyruğu adını hesapla
            this.processJournalQueuePath = processQueuePath + ";JOURNAL";

            // log dosyasının adını sakla
            this.logFilePath = logFilePath;
        }

        #endregion Constructors

        /// <summary>
        /// Returns null when the key is missing from appSettings.
        /// </summary>
        public static string GetConfigData(String configParameter)
        {
            return ConfigurationSettings.AppSettings[configParameter];
        }
        
        /// <summary>
        /// Verilen kuyrukta, Id ya da CorrelationId ile mesajı arar
        /// </summary>
        /// <param name="messageId">Aranan mesajın Id si</param>
        /// <param name="mqPath">Aranacak kuyruğun yolu</param>
        /// <param name="searchField">Aramanın yapılacağı alan</param>
        /// <param name="msgInfoRequest">Gelen info request mesajı</param>
        /// <returns>Mesaj kuyrukta bulunduysa True, değilse False</returns>
        private Boolean SearchMessageInQueue(string messageId, string mqPath, SearchFieldType searchField, System.Messaging.Message msgInfoRequest)
        {
            // Peeking leaves the tracked request in its queue. Each call waits up to
            // NUMBER_OF_SECONDS_TO_WAIT_FOR_MSG (2 s) for a match. Any failure yields false, so
            // callers cannot tell "absent" from "could not search"; only non-timeout errors are
            // logged.
            Boolean isFound = false;
            MessageQueue mqSearch = null;

            try
            {
                mqSearch = new MessageQueue(mqPath);
                if (searchField == SearchFieldType.ByID)
                    mqSearch.PeekById(messageId, new System.TimeSpan(0, 0, NUMBER_OF_SECONDS_TO_WAIT_FOR_MSG));
                else if (searchField == SearchFieldType.ByCorrelationID)
                    mqSearch.PeekByCorrelationId(messageId, new System.TimeSpan(0, 0, NUMBER_OF_SECONDS_TO_WAIT_FOR_MSG));

                // Dönüş değeri çıkış durumuna ata
                isFound = true;
            }
            catch (Exception ex)
            {
                // Eğer mesaj kuyrukta bulunmadıysa hata olmuş sayılmaz, bulunamadı olarak boolean değer döndürülür
                if (ex is MessageQueueException && ((ex as MessageQueueException).MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout))
                {
                    // Dönüş değeri çıkış durumuna ata
                    isFound = false;
                }
                else
                {
                    isFound = false;
                    // msgInfoRequest must not be null here, since its Id tags the log entry.
                    SendLogMessage(StringResources.NeoInfoRequestProcessor_InfoRequestProcessor_MsgSearchError(mqPath, ex.ToString()), msgInfoRequest.Id, messageId, logFilePath, Severity.Error);
                }
            }
            finally
            {
                // Runs on success and failure alike, so the queue handle is released on every
                // call.
                if (mqSearch != null)
                    mqSearch.Close();

                mqSearch = null;
            }

            // Dönüş değerinin verilmesi
            return isFound;
        }
        /// <summary>
        /// Mesajı okuyarak sorgulanan isteğin durumunu belirler
        /// </summary>
        /// <param name="msgInfoRequest">İşlenecek mesaj</param>
        /// <returns>Durum sorgusunun cevap mesajı</returns>
        public System.Messaging.Message ProcessInfoRequest(System.Messaging.Message msgInfoRequest)
        {
            // İstekte belirtilen plan referansı
            string reqMessageId = msgInfoRequest.CorrelationId;

            // İşi bitirecek aborrt mesaj bilgileri
            NeoAbortInfoMessage reqAbortMessage = (NeoAbortInfoMessage)msgInfoRequest.Body;

            // İşlem sonuç mesajı için değişken
            NeoResponseMessage sendResponseMessage = null;

            // Gerekli mesajın kuyrukta bulunmuş olup olmama durumu için
            Boolean isRequestFound = false;
            
            // PlanRequest kuyruğunda gönderilmemiş durumda gerekli request var mı?
            isRequestFound = SearchMessageInQueue(reqMessageId, planRequestQueuePath, SearchFieldType.ByID, msgInfoRequest);
            // Stages are checked from earliest to latest: the plan request queue (not sent yet),
            // then the process queue (being processed), then its journal (done). The referenced
            // request's Id comes from the info message's CorrelationId. It is matched against the
            // message Id in the plan request queue, but against CorrelationId in the process queue
            // and its journal.
            if (isRequestFound)
                sendResponseMessage = PrepareResponseMessage(reqAbortMessage, ResponseType.Waiting,StringResources.NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRWaiting);

            // Eğer hala aranan plan henüz IS'ye yollanmamışsa
            if (!isRequestFound)
            {
                // Process kuyruğunda gönderilmiş durumda gerekli request var mı?
                isRequestFound = SearchMessageInQueue(reqMessageId, processQueuePath, SearchFieldType.ByCorrelationID, msgInfoRequest);
                if (isRequestFound) sendResponseMessage = PrepareResponseMessage(reqAbortMessage, ResponseType.Processing,StringResources.NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRProcessing);
            }

            // Eğer hala aranan plan henüz IS'ye yollanmamışsa
            if (!isRequestFound)
            {
                // Process History kuyruğunda gönderilmiş durumda gerekli request var mı?
                isRequestFound = SearchMessageInQueue(reqMessageId, processJournalQueuePath, SearchFieldType.ByCorrelationID, msgInfoRequest);
                // The journal holds copies of messages already removed from the process queue, so
                // a hit here is answered as processed.
                if (isRequestFound) sendResponseMessage = PrepareResponseMessage(reqAbortMessage, ResponseType.Processed, StringResources.NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRProcessed);
            }

            // Also reached when every search failed with an error, so Unknown can mean the search
            // itself did not work. A request found nowhere costs three waits, up to 6 s.
            if (!isRequestFound)
                sendResponseMessage = PrepareResponseMessage(reqAbortMessage, ResponseType.Unknown, StringResources.NeoInfoRequestProcessor_InfoRequestProcessor_ResponseDescriptionIRUnknown);
            
            // Cevap mesajı hazırlanıyor
            System.Messaging.Message msgResponse = new System.Messaging.Message(sendResponseMessage);
            // Emir mesajındaki bilgiler response message a kopyalaniyor ve siralanıyor
            msgResponse.CorrelationId = msgInfoRequest.Id;

            // Sonuç mesajının kuyruğa verilmek üzere dönülmesi
            return msgResponse;
        }

        /// <summary>
        /// Info mesajı içindeki bilgilere göre, gönderilecek sonuc mesajı hazırlar
        /// </summary>
        /// <param name="infoMsg">Kuyruktan okunan mesaj</param>
        /// <param name="respType">karşı tarafa mesaj response tipi</param>
        /// <param name="description">karşı tarafa dönülecek mesaj içindeki Açıklama</param>
        private NeoResponseMessage PrepareResponseMessage(NeoAbortInfoMessage infoMsg, ResponseType respType, string description)
        {
            // Sonuç mesajının başlangıç değerlerinin ayarlanması
            NeoResponseMessage respMsg = new NeoResponseMessage();

            // Data File Info info
            respMsg.DataFile = new DataFileType();
            respMsg.DataFile.name = string.Empty;

            // Mesaj açıklazması 
            respMsg.Description = new DecsType();
            respMsg.Description.text = description;

            // Mesaj Info
            respMsg.MessageInfo = new MessageInfoType();
            respMsg.MessageInfo.type = MessageType.RESPONSE;
            // XmlSerializer writes a value-type member with a matching Specified flag only when
            // the flag is true; without it the type element is left out.
            respMsg.MessageInfo.typeSpecified = true;

            // Sipariş sahibi
            respMsg.RequestOwner = new RequestOwnerType();
            // Copied from the info message so the reply names the same requester;
            // infoMsg.RequestOwner must not be null.
            respMsg.RequestOwner.locationName = infoMsg.RequestOwner.locationName;
            respMsg.RequestOwner.locationNo = infoMsg.RequestOwner.locationNo;
            respMsg.RequestOwner.name = infoMsg.RequestOwner.name;

            // Response Info
            respMsg.ResponseStatus = new ResponseTypes();
            respMsg.ResponseStatus.value = respType;
            // Same Specified rule as the message type: without it the status value is not
            // serialized.
            respMsg.ResponseStatus.valueSpecified = true;

            // Versiyon bilgisi
            respMsg.Version = ProcessorConfigurationView.GetProcessorSettings().VersionInfo;
            return respMsg;
        }

        /// <summary>
        /// Logları ana log kuyruğuna yollar
        /// </summary>
        /// <param name="logMessage">Logda gözükecek detay</param>
        /// <param name="infoMsgId">Gelen mesajın Id si</param>
        /// <param name="refMsgId">Referans mesajın Id si</param>
        /// <param name="logFilePath">Log dosyalarının yolu</param>
        /// <param name="severity">Severity değeri (Information, Error, Warning)</param>
        public static void SendLogMessage(String logMessage, string infoMsgId, string refMsgId, string logFilePath, Severity severity)
        {
            // log kuyruğuna ilgili mesajın gonderilmesi için LogEntry objesinin hazırlanması
            LogEntry lEntry = new LogEntry();

            // hazırlanacak log mesajının icerigi
            lEntry.Message = logMessage;

            // hazırlanacak log mesajının kategorisi ve önem derecesi
            // kategorisi her zaman seçilmek zorunda, seçilmediğinde hata meydana gelebilmekte (default category)
            lEntry.Category = "NeoInfoProcessorLog";
            lEntry.Severity = severity;

            // Info mesaj id si
            lEntry.ExtendedProperties.Add("InfoMessageId", infoMsgId);
            // Referans mesaj id si
            lEntry.ExtendedProperties.Add("RefMessageId", refMsgId);

            // A per-request file name is added only when both the path and a non-blank Id are
            // present. Backslashes in the Id become '#' so the Id cannot form subfolders: path
            // "C:\Logs\" with Id "abc\17" gives "C:\Logs\abc#17.log". The path is concatenated as
            // is, so it must end with a separator.
            if (logFilePath != null && infoMsgId != null && !infoMsgId.Trim().Equals(string.Empty))
                lEntry.ExtendedProperties.Add("LogFileName", logFilePath + infoMsgId.Replace("\\", "#") + ".log");

            // Where the entry ends up depends on the logging configuration for this category.
            Logger.Write(lEntry);
        }
        /// <summary>
        /// Selects which message property SearchMessageInQueue matches the id against.
        /// </summary>
        private enum SearchFieldType 
        {
            ByID,
            ByCorrelationID
        }
    }
}
