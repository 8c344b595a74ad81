using System;
using System.ServiceProcess;
using System.Messaging;
using System.Timers;
using System.Diagnostics;
using System.Xml.Serialization;
using MideVio.Neo.QueueMessage;
using MideVio.Neo.SharedLibrary;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace MideVio.Neo.InfoRequestProcessor
{
    /// <summary>
    /// InfoProcessor bekleme kuyruğundan mesajları alıp,
    /// timer tarafından belirlenen süre kadar inaktif kalacaktır. Mesajı aldıktan sonra ilgili
    /// emirin durumunu VISIS sunucumuza gerekli mesaj göndererek soracaktır
    /// </summary>
    public class NeoInfoRequestProcessor : System.ServiceProcess.ServiceBase
    {
        #region Private Fields

        /// <summary>
        /// Used as the event log source and the service name. It must equal the ServiceName set in
        /// the installer.
        /// </summary>
        private const string eventSourceName = "NeoInfoRequestProcessor";
        /// <summary>
        /// Milliseconds, as Timer.Interval expects: 15000 is a tick every 15 s.
        /// </summary>
        private const double defaultTimerInterval = 15000;

        /// <summary>
        /// Processor servisin başlaması için gerekli olan config parametrelerini okuyacak
        /// olan ve mesajları periyodik olarak işlemesini sağlayacak timer nesnesi
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Designer destegi icin kullanılan bilesen deposu
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Mesajlar işlenirken true olur ve yeni timer_elapsed olaylarını bekletir
        /// </summary>
        private bool working = false;

        /// <summary>
        /// InfoProcessor Stop edilmek istendiğinde aktif olur. Stop ettikten sonra başlatabilmek için önce bu değişkenin false yapılması gerekmektedir
        /// </summary>
        private bool stopSignalReceived = false;

        /// <summary>
        /// İşlem stop sinyali geldiğinde, bu sinyal geldikten sonra başlayıp da bitemeyen işlemlerin 
        /// tamamlanmasının beliremek için tutulmaktadır
        /// </summary>
        private DateTime stopSignalTime;

        /// <summary>
        /// Mesajı VISIS sunucusundaki processor'a göndereceğimiz ve çeşitli dosyalara yazacağımız sırasındaki mesajlar
        /// </summary>
        private string planRequestQueuePath = null;

        /// <summary>
        /// Karşı taraftaki processor servisin dinlediği process kuyruğunun yolu
        /// </summary>
        private string processQueuePath = null;

        /// <summary>
        /// Eğer implementasyon bilgisayarında mesajları almak istiyorsak dinlememiz gereken kuyruk yolu
        /// </summary>
        private string infoQueuePath = null;

        /// <summary>
        /// Karşı taraftan gelen mesajları yazacağımız response kuyruğunun yolu
        /// </summary>
        private string responseQueuePath = null;

        /// <summary>
        /// Log dosyalarının yazılacağı yol
        /// </summary>
        private string logFilePath = null;

        #endregion Private Fields


        #region Constructors

        public NeoInfoRequestProcessor()
        {
            // Designer tarafından komponentlerin ilk değerlerinin set edilmesi
            InitializeComponent();
        }

        #endregion

        #region Static Methods

        // The main entry point for the process
        private static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new NeoInfoRequestProcessor() };
            // Run blocks until the service stops; the process ends when it returns.
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }

        #endregion Static Methods

        #region Component Designer generated code

        /// <summary>
        /// Designer destegi icin gerekli metot - Bu metodun icerigi kod editoru ile degistirilmemelidir.
        /// </summary>
        private void InitializeComponent()
        {
            // Timer ve timer event handler'ı set edilir
            this.timer = new System.Timers.Timer();

            ((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();

            // timer ı set et
            this.timer.Enabled = false;
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);

            this.ServiceName = NeoInfoRequestProcessor.eventSourceName;
            ((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
        }

        /// <summary>
        /// Temizlik için kullanılacak olan kaynakları temizle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #endregion Component Designer generated code

        #region Overrides of ServiceBase methods

        /// <summary>
        /// Servis baslayinca gerekli ilklendirmeler burada yapilir
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Log ver, servisin baslatildigini bildir
            SendLogMessage(StringResources.NeoProcessors_Service_OnStart(ServiceName), string.Empty, string.Empty, Severity.Information, !this.AutoLog);

            // Config dosyasindaki timer degerinin hatali girilmis olma durumu sira kontrol altina alindiginda
            // Default bir deger de verilir
            try
            {
                // timer interval time ı veriyoruz ve timer i enable ediyoruz.. 
                // config dosyasındaki timer interval ı almak için configurationView'daki "InfoProcessorTimerInterval" parametresi
                // kullanılıyor
                timer.Interval = ProcessorConfigurationView.GetTimerIntervalData("InfoProcessorTimerInterval").Interval;
            }
            catch (Exception ex)
            {
                timer.Interval = defaultTimerInterval;
                // Any failure to read the interval, including a missing entry, falls back to 15 s
                // and only warns; startup continues.
                EventLog.WriteEntry(eventSourceName, StringResources.NeoProcessors_Service_InvalidConfigDataTimerInterval("InfoProcessorTimerInterval", defaultTimerInterval.ToString()) + " - " + ex.Message, EventLogEntryType.Warning);
            }

            string errorMessage;
            try
            {
                // All paths are read in one block, so the first missing entry leaves that path and
                // every later one null.
                infoQueuePath = ProcessorConfigurationView.GetMsmqData("InfoQueuePath").Path;
                responseQueuePath = ProcessorConfigurationView.GetMsmqData("ResponseQueuePath").Path;
                planRequestQueuePath = ProcessorConfigurationView.GetMsmqData("RequestQueuePath").Path;
                processQueuePath = ProcessorConfigurationView.GetMsmqData("ProcessQueuePath").Path;
                logFilePath = ProcessorConfigurationView.GetProcessorSettings().LogFilePath;
            }
            catch (Exception ex)
            {
                errorMessage = StringResources.NeoInfoRequestProcessor_ProcessController_MissingQueuePathConfigData + " " + StringResources.NeoProcessors_Service_WillBeStopped(ServiceName) + " " + ex.Message;

                // Log file'i yaz
                EventLog.WriteEntry(eventSourceName, errorMessage, EventLogEntryType.Error);

                // A starting service cannot be stopped, so the start fails instead and the service
                // control manager stops the service.
                throw;
            }

            // timer'i çalıştır
            timer.Enabled = true;
        }

        /// <summary>
        /// Servis durdurulunca yapilacak islerin yapildigi metot
        /// </summary>
        protected override void OnStop()
        {
            // Stop edildiğini timer event'ında kontrol için işaretle
            stopSignalReceived = true;
            // Recorded so that ticks raised after this moment are dropped in timer_Elapsed.
            // Disabling the timer alone does not stop an Elapsed event already queued on the
            // thread pool.
            stopSignalTime = DateTime.Now;

            // timer ı durdur
            timer.Enabled = false;

            // Stop stop olduğu anda log message gönder
            SendLogMessage(StringResources.NeoProcessors_Service_OnStop(ServiceName), string.Empty, string.Empty, Severity.Information, !this.AutoLog);
        }
        #endregion

        #region Custom methods


        /// <summary>
        /// Kuyruktaki info isteklerini periyodik olarak işleyen timer'ın olayı
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (stopSignalReceived)
            {
                // Ticks signalled before the stop still run, so work started earlier can finish;
                // later ones return at once.
                if (DateTime.Compare(stopSignalTime, e.SignalTime) < 0) return;
            }

            // Elapsed is raised on thread pool threads, so a tick can arrive while the previous
            // message is still being handled; such a tick is skipped, not queued. Each tick
            // handles at most one message, so at the 15 s default that is 4 requests a minute.
            if (!working) ProcessMessage();
        }

        /// <summary>
        /// Kuyruktan mesaj okunur
        /// </summary>
        /// <param name="mqInfoRequest">Okunacak info request kuyruğu</param>
        /// <returns>Info request mesajı</returns>
        private System.Messaging.Message ReadInfoMsgFromQueue(System.Messaging.MessageQueue mqInfoRequest)
        {
            System.Messaging.Message infoRequestMsg = null;

            // CorrelationId must be read because it carries the Id of the request being asked
            // about. The XML formatter lets the body be cast to NeoAbortInfoMessage later.
            try
            {
                // Mesajın düzgün ayırt edilebilmesi amacıyla mesajın tipi belirlendi.
                mqInfoRequest.MessageReadPropertyFilter.CorrelationId = true;
                mqInfoRequest.Formatter = new System.Messaging.XmlMessageFormatter(new Type[] { typeof(NeoAbortInfoMessage) });
                // Receive removes the message before it is processed; if handling fails later, the
                // request is not put back. With an empty queue the 1 s timeout leaves the result
                // null without logging.
                infoRequestMsg = mqInfoRequest.Receive(new TimeSpan(0, 0, 1)); // 1 sn bekle
                // Routine reads go only to the logger, not to the Windows Event Log.
                SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_InfoReqMsgRead, infoRequestMsg.Id, infoRequestMsg.CorrelationId, Severity.Information, false);
            }
            catch (MessageQueueException ex)
            {
                // Mesaj kuyrukta bulunmuyorsa hata sayılmaz
                if (ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                {
                    // Kuyrukta mesaj yoksa loglanmaz
                }
                else
                    SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_InfoReqMsgReadError(infoQueuePath, ex.ToString()), string.Empty, string.Empty, Severity.Error, true);

            }
            catch (Exception ex)
            {
                SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_InfoReqMsgReadError(infoQueuePath, ex.ToString()), string.Empty, string.Empty, Severity.Error, true);
            }

            // Null means either an empty queue or a read error; the caller treats both as nothing
            // to do.
            return infoRequestMsg;
        }

        /// <summary>
        /// Info mesajı işlenir
        /// </summary>
        private void ProcessMessage()
        {
            // Set first and cleared only in finally, so an exception or the early return on an
            // empty queue never leaves it true and blocks every later tick.
            working = true;
            MessageQueue mqInfoRequest = null;
            MessageQueue mqInfoResponse = null;

            System.Messaging.Message msgInfoRequest = null;
            System.Messaging.Message msgInfoResponse = null;

            try
            {
                #region request okuma
                // bekleme kuyruğu ile bağlantı kurulmasi
                mqInfoRequest = new MessageQueue(infoQueuePath);
                msgInfoRequest = ReadInfoMsgFromQueue(mqInfoRequest);

                // Kuyrukta info isteği yoksa çık
                if (msgInfoRequest == null)
                    return;

                #endregion request okuma

                // Info isteğini işleyecek manager oluşturuluyor
                InfoProcessManager infoManager = new InfoProcessManager(planRequestQueuePath, processQueuePath, logFilePath);

                // Mesajın işlenmesi okunan mesajla başlıyor
                SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_MsgProcessStarting, msgInfoRequest.Id, msgInfoRequest.CorrelationId, Severity.Information, true);
                // A new manager is built per message from the queue paths read in OnStart.
                msgInfoResponse = infoManager.ProcessInfoRequest(msgInfoRequest);

                // Mesajın işlenmesi tamamlanandı
                SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_MsgProcessCompleted, msgInfoRequest.Id, msgInfoRequest.CorrelationId, Severity.Information, true);

                #region response gönderme
                //ayrı bir işlem servusinin okuması için response kuyruğu açılır
                mqInfoResponse = new MessageQueue(responseQueuePath);
                mqInfoResponse.Send(msgInfoResponse, "NeoInfoRequestResponse");
                // msgInfoResponse.Id is read after Send because MSMQ assigns the Id when the
                // message is sent. The Body cast works since the body is the locally built
                // NeoResponseMessage.
                SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_ResponseMsgSent(((NeoResponseMessage)msgInfoResponse.Body).Description.text, msgInfoResponse.Id, msgInfoResponse.CorrelationId), msgInfoRequest.Id, msgInfoRequest.CorrelationId, Severity.Information, true);
                #endregion
            }
            catch (Exception ex)
            {
                // Hata oluştu, hatanın yazılması
                SendLogMessage(StringResources.NeoInfoRequestProcessor_ProcessController_InfoReqMsgProcessError(ex.ToString()), msgInfoRequest == null ? string.Empty : msgInfoRequest.Id, msgInfoRequest == null ? string.Empty : msgInfoRequest.CorrelationId, Severity.Error, true);

            }
            finally
            {
                // kuyruklarin kapatılması
                if (mqInfoRequest != null) mqInfoRequest.Close();
                if (mqInfoResponse != null) mqInfoResponse.Close();

                mqInfoRequest = null;
                mqInfoResponse = null;
                working = false;
            }
        }

        /// <summary>
        /// Logları ana log kuyruğuna yollar
        /// </summary>
        /// <param name="logMessage">Logda gözükecek detay</param>
        /// <param name="infoMsgId">Gelen mesajın Id si</param>
        /// <param name="refMsgId">Gelen mesajın oluşturduğu mesajın Id si, bulunamadıysa boş olabilir</param>
        /// <param name="severity">Severity değeri (Information, Error, Warning)</param>
        /// <param name="writeToEventLog">Eğer doğru ise log ayrıca Windows Event Log da gözükecek</param>
        private void SendLogMessage(String logMessage, string infoMsgId, string refMsgId, Severity severity, bool writeToEventLog)
        {
            // The Ids are appended on their own lines only when non-blank, so a message with empty
            // Ids becomes the text plus two trailing spaces.
            if (writeToEventLog) EventLog.WriteEntry(eventSourceName,string.Format("{0} {1} {2}", logMessage, infoMsgId == null || infoMsgId.Trim() == string.Empty ? string.Empty : Environment.NewLine + "InfoMessageId:" + infoMsgId, refMsgId == null || refMsgId.Trim() == string.Empty ? string.Empty : Environment.NewLine + "RefMessageId:" + refMsgId), severity == Severity.Error ? EventLogEntryType.Error : EventLogEntryType.Information);
            // Always forwarded to the logger, whether or not an event log entry was written.
            InfoProcessManager.SendLogMessage(logMessage,infoMsgId,refMsgId, logFilePath, severity);
        }
        #endregion Custom methods
    }
}
