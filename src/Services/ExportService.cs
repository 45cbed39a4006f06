/*
 * Moves transmitter configurations in and out of the app as email attachments. Export writes a
 * JSON envelope with the product id, format version 1 and the serialized transmitter. It
 * Base64-encodes that into a .tcf file and emails it to the contact address. ExportAsPdfAsync does
 * the same with a one-page PDF record. Import runs the reverse: bytes handed to the static
 * ExternalFileContent are decoded, matched to known transmitter metadata, rebuilt, validated and
 * saved as a new project. The static instance and content fields let a file arrive before or after
 * the service is constructed.
 */
using System;
using System.Composition;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MineTra.Data;
using MineTra.Transmitters;
using MineTra.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Plugin.Messaging;

namespace MineTra.Services
{
    [Shared]
    [Export(typeof(IExportService))]
    public class ExportService : IExportService
    {
        /// <summary>
        /// Registers the instance, then calls Import, so content stored before the service existed
        /// is processed now.
        /// </summary>
        [ImportingConstructor]
        public ExportService(IAppInfoService appInfoService, IMessageService messageService, IDialogService dialogService, ITransmitterService transmitterService, TransmitterFactory transmitterFactory, IProjectService projectService)
        {
            m_AppInfoService = appInfoService;
            m_MessageService = messageService;
            m_DialogService = dialogService;
            m_TransmitterService = transmitterService;
            m_TransmitterFactory = transmitterFactory;
            m_ProjectService = projectService;
            m_Instance = this;
            Import();
        }

        #region Implementation of IExportService

        /// <summary>
        /// Produces {"Product": id, "Version": 1, "Configuration": {...}}. The object is closed
        /// inside the using block, so the writer has flushed before the builder is read.
        /// </summary>
        public async Task ExportAsync(Transmitter transmitter)
        {
            var builder = new StringBuilder();

            using (var jw = new JsonTextWriter(new StringWriter(builder)))
            {
                jw.Formatting = Newtonsoft.Json.Formatting.Indented;

                jw.WriteStartObject();
                jw.WritePropertyName("Product");
                jw.WriteValue(transmitter.Metadata.Id);

                jw.WritePropertyName("Version");
                jw.WriteValue(1);

                jw.WritePropertyName("Configuration");
                // A default JsonSerializer writes the whole transmitter as the value of
                // Configuration.
                JsonSerializer ser = new JsonSerializer();
                ser.Serialize(jw, transmitter);

                jw.WriteEndObject();
            }

            var exportedContent = builder.ToString();
            // Base64 over the UTF-8 bytes. ReadContent undoes it in reverse: bytes to Base64 text,
            // decode, then UTF-8 JSON.
            exportedContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(exportedContent));
            // The local timestamp to the second keeps names distinct between exports of the same
            // transmitter.
            var attachmentName = "Configuration " + transmitter.Metadata.Name + " " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + FileExtension;
            var attachmentPath = Path.Combine(m_MessageService.PathForAttachments, attachmentName);
            // The file is written before the email check, so it stays in the attachments folder
            // even when no email can be sent.
            File.WriteAllText(attachmentPath, exportedContent);
            if (m_MessageService.CanSendEmail)
            {
                var email = m_MessageService.NewEmailMessageBuilder()
                    .WithAttachment(attachmentPath, ContentType)
                    .To(m_AppInfoService.ContactEmail)
                    .Subject(attachmentName)
                    .Build();
                await m_MessageService.SendEmailAsync(email);
            }
            else
            {
                await m_DialogService.AlertAsync("No email is configured on the device!", "Error");
            }
        }

        /// <summary>
        /// Setting content imports it at once through the registered instance. If no instance
        /// exists yet, the bytes wait for the constructor.
        /// </summary>
        public static byte[] ExternalFileContent
        {
            get
            {
                return m_ExternalFileContent;
            }
            set
            {
                m_ExternalFileContent = value;
                m_Instance?.Import();
            }
        }

        /// <summary>
        /// async void so the setter and constructor can start it without awaiting; ImportAsync
        /// catches its own errors. The content is cleared before importing so it is never imported
        /// twice. That clear re-enters Import through the setter but finds null and stops.
        /// </summary>
        private async void Import()
        {
            byte[] content = ExternalFileContent;
            if (content != null)
            {
                ExternalFileContent = null;
                await this.ImportAsync(content);
            }
        }

        /// <summary>
        /// Each failing stage ends in an alert with the exception message. This covers bad Base64
        /// or JSON from ReadContent, unknown products, factory failures and invalid configurations.
        /// </summary>
        private async Task ImportAsync(byte[] exportedContent)
        {
            try
            {
                ReadContent(exportedContent, out var product, out var configuration);
                var metadata = m_TransmitterService.GetTransmitterById(product);
                if (metadata == null)
                {
                    throw new InvalidDataException("Transmitter is not supported by this app!");
                }

                var transmitter = await m_TransmitterFactory.CreateTransmitter(configuration, metadata);
                if (transmitter == null)
                    throw new InvalidDataException("Errors in configuration");

                // Validation happens on the view model built from the transmitter, not on the raw
                // configuration.
                var transmitterVM = m_TransmitterFactory.Create(transmitter);
                if (!transmitterVM.IsConfigurationValid)
                    throw new InvalidDataException("Errors in configuration");

                // The import is saved as a new project.
                var projectVM = new ProjectViewModel(transmitterVM);
                await m_ProjectService.SaveAsync(projectVM);
            }
            catch(Exception ex)
            {
                await m_DialogService.AlertAsync(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Property names match case-insensitively. Version must be exactly 1; a missing Version
        /// leaves 0 and is rejected. A missing Product or Configuration is not rejected here.
        /// </summary>
        private void ReadContent(byte[] exportedContent, out string product, out string configuration)
        {
            string exportedContentDecoded = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(exportedContent)));
            var version = 0;
            product = "";
            configuration = "";

            JObject o = JObject.Parse(exportedContentDecoded);
            if (o.TryGetValue("Product", StringComparison.OrdinalIgnoreCase, out var productToken))
            {
                product = productToken.Value<string>();
            }

            if (o.TryGetValue("Version", StringComparison.OrdinalIgnoreCase, out var versionToken))
            {
                version = versionToken.Value<int>();
            }

            if (version != 1)
            {
                throw new InvalidDataException("Fileformat version not supported by this app");
            }

            if (o.TryGetValue("Configuration", StringComparison.OrdinalIgnoreCase, out var configurationToken))
            {
                // ToString re-serializes the Configuration subtree as JSON text for
                // TransmitterFactory.
                configuration = configurationToken.ToString();
            }
        }

        /// <summary>
        /// The extension and MIME type are used for every exported configuration attachment.
        /// </summary>
        private static readonly string FileExtension = ".tcf";
        private static readonly string ContentType = "application/tcf";
        #endregion

        /// <summary>
        /// The last constructed service; the static ExternalFileContent setter reaches it here.
        /// </summary>
        private static ExportService m_Instance;
        private static byte[] m_ExternalFileContent;
        private readonly IMessageService m_MessageService;
        private readonly IAppInfoService m_AppInfoService;
        private readonly IDialogService m_DialogService;
        private readonly ITransmitterService m_TransmitterService;
        private readonly TransmitterFactory m_TransmitterFactory;
        private readonly IProjectService m_ProjectService;

        /// <summary>
        /// Draws one page of the transmitter's configuration record in fixed positions. The title
        /// sits at x 250, y 80. Rows start at y 130 and step 15, so the fourth field lands at 130 +
        /// 3 × 15 = 175. Keys go at x 50 and values in bold at x 320. Date and signature sit at
        /// fixed y 750 and 770 whatever the field count.
        /// </summary>
        public async Task ExportAsPdfAsync(Transmitter transmitter)
        {
            var configuration = transmitter.ConfigurationProtocol();
            var document = new PdfDocument();
            var gfx = XGraphics.FromPdfPage(document.AddPage());
            var textColor = XColor.FromArgb(0, 0, 0);
            var fontName = "sans-serif";

            var stdFont = new XFont(fontName, 10, XFontStyle.Regular);
            var boldFont = new XFont(fontName, 10, XFontStyle.Bold);
            var brush = new XSolidBrush(textColor);
            gfx.DrawString(configuration.Title, new XFont(fontName, 20, XFontStyle.Regular), brush, 250, 80);

            var startY = 130;
            var offsetY = 15;
            foreach (var field in configuration.Fields)
            {
                gfx.DrawString(field.Key, stdFont, brush, 50, startY);
                gfx.DrawString(field.Value, boldFont, brush, 320, startY);
                startY += offsetY;
            }
            gfx.DrawString("Date", stdFont, brush, 50, 750);
            gfx.DrawString(configuration.Date, boldFont, brush, 300, 750);
            gfx.DrawString("Signature:", stdFont, brush, 50, 770);

            var pen = new XPen(textColor);
            // A 200-point line from x 300 to 500 on the signature row gives space to sign.
            gfx.DrawLine(pen, new XPoint(300, 770), new XPoint(500, 770));
            var attachmentName = "Configuration " + transmitter.Metadata.Name + " " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".pdf";
            var attachmentPath = Path.Combine(m_MessageService.PathForAttachments, attachmentName);
            // Saved before the email check, as in ExportAsync, so the PDF stays on disk either
            // way.
            document.Save(attachmentPath);
            if (m_MessageService.CanSendEmail)
            {
                var email = m_MessageService.NewEmailMessageBuilder()
                    .WithAttachment(attachmentPath, "application/pdf")
                    .To(m_AppInfoService.ContactEmail)
                    .Subject(attachmentName)
                    .Build();
                await m_MessageService.SendEmailAsync(email);
            }
            else
            {
                await m_DialogService.AlertAsync("No email is configured on the device!", "Error");
            }
        }
    }
}
