/*
 * Builds Transmitter objects and their TransmitterViewModels from transmitter metadata, exported
 * as one shared instance through System.Composition. The transmitter type comes from the
 * metadata's TransmitterType name, which is resolved with Type.GetType. The type is then created
 * by reflection with arguments that depend on the source: metadata alone, Bluetooth device info
 * plus configuration, or an NFC configuration; JSON text is deserialized instead. Metadata is
 * looked up by manufacturer or product id through ITransmitterService, and the settings and dialog
 * services are passed on to each view model.
 */
using System;
using System.Composition;
using System.Threading.Tasks;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;
using MineTra.ViewModels;
using Newtonsoft.Json;

namespace MineTra.Data
{
    [Shared, Export(typeof(TransmitterFactory))]
    public class TransmitterFactory
    {
        private readonly ITransmitterService m_TransmitterService;
        private readonly ISettingsService m_SettingsService;
		private readonly IDialogService m_DialogService;

		#region Constructor

		[ImportingConstructor]
        public TransmitterFactory(ITransmitterService transmitterService,
                                  ISettingsService settingsService,
                                  IDialogService dialogService)
        {
            m_TransmitterService = transmitterService;
            m_SettingsService = settingsService;
			m_DialogService = dialogService;
		}

		#endregion

		#region Methods 

		/// <summary>
		/// The nested initializer sets UserSign and the current temperature unit on the transmitter
		/// the view model already holds, so the created object must be a Transmitter, not null.
		/// </summary>
		public TransmitterViewModel Create(TransmitterMetadata transmitterMetadata)
        {
            return new TransmitterViewModel(Activator.CreateInstance(Type.GetType(transmitterMetadata.TransmitterType), transmitterMetadata) as Transmitter,
                                            transmitterMetadata.Image,
                                            m_SettingsService,
											m_DialogService)
            {
                Transmitter =
                {
                    UserSign = m_SettingsService.UserSign,
                    Unit = m_SettingsService.CurrentTemperatureUnit.Unit
                }
            };
        }

		/// <summary>
		/// Any failure, including no matching constructor or a constructor that rejects the data,
		/// becomes null, which callers read as no match for this metadata.
		/// </summary>
		public TransmitterViewModel CreateFromBluetoothConfiguration(TransmitterMetadata transmitterMetadata, string deviceInfo, string configuration)
		{
			try
			{
				return new TransmitterViewModel(Activator.CreateInstance(Type.GetType(transmitterMetadata.TransmitterType), deviceInfo, configuration, transmitterMetadata) as Transmitter,
												transmitterMetadata.Image,
												m_SettingsService,
												m_DialogService);
			}
			catch (Exception)
			{
				// Didn't match that Metadata.
				return null;
			}
		}

		/// <summary>
		/// Only the first metadata whose product id matches is tried; if its constructor fails, the
		/// result is null and later entries are not tried.
		/// </summary>
		public TransmitterViewModel CreateFromBluetoothConfiguration(String manufactureId, String productId, string deviceInfo, string configuration)
		{
			if (String.IsNullOrEmpty(deviceInfo) || String.IsNullOrEmpty(configuration))
				return null;
			
			var transmitterMetadata = m_TransmitterService.GetTransmittersByManufactureId(manufactureId);

			// Find matching Metadata by comparing the product id with the product code
			foreach (var metadata in transmitterMetadata)
			{
				if (metadata.IsCompatibleProductId(productId))
					return CreateFromBluetoothConfiguration(metadata, deviceInfo, configuration);
			}

			return null;
		}

		/// <summary>
		/// Tries each metadata of the manufacturer in order and returns the first transmitter that
		/// constructs. Activator wraps constructor errors, so an inner exception message overwrites
		/// errorMessage each time, while an outer message is kept only when nothing was recorded
		/// yet. If all fail, null is returned along with that message.
		/// </summary>
		public TransmitterViewModel CreateFromNfcConfiguration(String manufactureId, INfcTransmitterConfiguration configuration, out string errorMessage)
		{
			errorMessage = "";
			if (configuration == null)
				return null;

			var transmitterMetadata = m_TransmitterService.GetTransmittersByManufactureId(manufactureId);

		    foreach (var metadata in transmitterMetadata)
		    {
                try
                {
                    return new TransmitterViewModel(Activator.CreateInstance(Type.GetType(metadata.TransmitterType), configuration, metadata) as Transmitter,
                                                    metadata.Image,
                                                    m_SettingsService,
                                                    m_DialogService);

                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null)
                        errorMessage = ex.InnerException.Message;
                    else if (String.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = ex.Message;
                    }
                }
            }

            return null;
		}

		/// <summary>
		/// Requires transmitter.Metadata to be set, because its image is passed to the view model.
		/// </summary>
		public TransmitterViewModel Create(Transmitter transmitter)
		{
			return new TransmitterViewModel(transmitter,
											transmitter.Metadata.Image,
											m_SettingsService,
											m_DialogService);
		}

		/// <summary>
		/// Deserialization runs in a task from Task.Factory.StartNew. Metadata is assigned
		/// afterwards, replacing whatever the JSON set, and a result that is not a Transmitter
		/// makes that assignment throw, which the await rethrows.
		/// </summary>
		public async Task<Transmitter> CreateTransmitter(String configuration, TransmitterMetadata transmitterMetadata)
        {
            Transmitter transmitter = null;
            await Task.Factory.StartNew(() =>
            {
                transmitter = JsonConvert.DeserializeObject(configuration, Type.GetType(transmitterMetadata.TransmitterType)) as Transmitter;
                transmitter.Metadata = transmitterMetadata;
            });

            return transmitter;
        }

        /// <summary>
        /// When the product id has no metadata, this returns a null task rather than a task holding
        /// null, so callers must check it before awaiting.
        /// </summary>
        public Task<Transmitter> CreateTransmitter(String configuration, ProjectMetadata projectMetadata)
        {
            TransmitterMetadata transmitterMetadata = m_TransmitterService.GetTransmitterByProductId(projectMetadata.ProductId);
            if (transmitterMetadata == null)
                return null;

            return CreateTransmitter(configuration, transmitterMetadata);
        }

		#endregion
	}
}
