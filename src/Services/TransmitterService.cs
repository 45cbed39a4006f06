/*
 * Holds metadata for the transmitter models this app supports and answers lookups over it.
 * LoadAsync reads two bundled JSON files from the Android assets on a worker thread and keeps
 * those that deserialise and are active for this app's id. It then replaces the list in one
 * assignment, skipping any file that fails to read or parse. Until a load completes, Transmitters
 * yields an empty list, so single lookups return null and the manufacturer lookup returns nothing.
 * The interface is implemented explicitly and forwards to protected virtual members, so a
 * subclass's overrides also change what interface callers get.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MineTra.Transmitters;
using MineTra.Utilities;
using Newtonsoft.Json;
using Android.App;
using System;
using System.Composition;

namespace MineTra.Services
{
    [Shared]
    [Export(typeof(ITransmitterService))]
    public class TransmitterService : ITransmitterService
    {
        #region Private Variables

        /// <summary>
        /// Null until the first Transmitters read or the end of LoadAsync. Each LoadAsync replaces
        /// the list rather than adding to it.
        /// </summary>
        private List<TransmitterMetadata> m_Transmitters;
        /// <summary>
        /// Supplies the app Id that decides which loaded transmitters are kept.
        /// </summary>
        private IAppInfoService m_AppInfoService;

        #endregion

        [ImportingConstructor]
        public TransmitterService(IAppInfoService appInfoService)
        {
            m_AppInfoService = appInfoService;
        }

        #region Methods

        /// <summary>
        /// Gets the transmitters.
        /// </summary>
        protected virtual IEnumerable<TransmitterMetadata> Transmitters
        {
            get
            {
                if (m_Transmitters == null)
                {
                    // Stored only while still null, so a list that the load stores meanwhile is kept.
                    System.Threading.Interlocked.CompareExchange(ref this.m_Transmitters, new List<TransmitterMetadata>(), null);
                }

                // An empty list when LoadAsync has not finished yet.
                return m_Transmitters;
            }
        }
        /// <summary>
        /// Gets the transmitter by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        protected virtual TransmitterMetadata GetTransmitterById(string id)
        {
            // Exact, case-sensitive Id match. The first match in load order wins, and null means
            // none.
            return this.Transmitters.FirstOrDefault(currentTransmitter => currentTransmitter.Id == id);
        }

        /// <summary>
        /// Gets the transmitter by name.
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual TransmitterMetadata GetTransmitterByName(string name)
        {
            // Same as the Id lookup but on Name, returning null when nothing matches.
            return this.Transmitters.FirstOrDefault(currentTransmitter => currentTransmitter.Name == name);
        }

        /// <summary>
        /// Gets the transmitter by product id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        protected virtual TransmitterMetadata GetTransmitterByProductId(string id)
        {
            // Compatibility is decided by each entry's IsCompatibleProductId. Entries are tried in
            // load order, TT33's file before TT53's.
            return this.Transmitters.FirstOrDefault(currentTransmitter => currentTransmitter.IsCompatibleProductId(id));
        }

        /// <summary>
        /// Gets the transmitters by manufacture identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        protected virtual IEnumerable<TransmitterMetadata> GetTransmittersByManufactureId(string id)
        {
            // Where is deferred: it runs when enumerated, but over the list fetched at call time,
            // so a list swapped in later by LoadAsync is not seen.
            return this.Transmitters.Where(currentTransmitter => currentTransmitter.IsCompatibleManufactureId(id));
        }

        /// <summary>
        /// Loads the transmitter metadata files.
        /// </summary>
        protected virtual Task<bool> LoadAsync()
        {
            // Task.Run keeps the asset reading and JSON parsing off the caller's thread.
            return Task.Run(() =>
            {
                // Files are read from the Transmitters asset folder in this order, which is also
                // the lookup order.
                var transmitterMetadataFiles = new string[]
                {
                    "TransmitterTT33.json",
                    "TransmitterTT53.json"
                };

                var transmitters = new List<TransmitterMetadata>();
                foreach( var file in transmitterMetadataFiles)
                {
                    var result = string.Empty;
                    TransmitterMetadata transmitter = null;

                    // Any failure to open, read or parse leaves transmitter null, and that file is
                    // skipped without notice.
                    try
                    {
                        // Read the json from file
                        using (var sr = new StreamReader(Application.Context.Assets.Open(Path.Combine("Transmitters", file))))                        
                            result = sr.ReadToEnd();

                        transmitter = JsonConvert.DeserializeObject<TransmitterMetadata>(result);
                    }
                    catch (Exception)
                    {
                    }

                    if(transmitter != null)
                    {
                        // Entries not active for this app's Id are dropped.
                        if(transmitter.IsActiveForApp(m_AppInfoService.Id))
                        {
                            transmitters.Add(transmitter);
                        }
                    }
                }

                // Assigned once, after every file has been processed, so readers never see a
                // half-filled list. The task reports true even if no file was loaded.
                m_Transmitters = transmitters;
                return true;
            });
        }
        #endregion

        #region TransmitterService Implementation

        /// <inheritdoc cref="ITransmitterService.Transmitters"/>
        IEnumerable<TransmitterMetadata> ITransmitterService.Transmitters
        {
            get
            {
                return this.Transmitters;
            }
        }

        /// <inheritdoc cref="ITransmitterService.GetTransmitterById(string)"/>
        TransmitterMetadata ITransmitterService.GetTransmitterById(string id)
        {
            return GetTransmitterById(id);
        }

        /// <inheritdoc cref="ITransmitterService.GetTransmitterByName(string)"/>
        TransmitterMetadata ITransmitterService.GetTransmitterByName(string name)
        {
            return GetTransmitterByName(name);
        }

        /// <inheritdoc cref="ITransmitterService.GetTransmitterByProductId(string)"/>
        TransmitterMetadata ITransmitterService.GetTransmitterByProductId(string id)
        {
            return GetTransmitterByProductId(id);
        }

        /// <inheritdoc cref="ITransmitterService.GetTransmittersByManufactureId(string)"/>
        IEnumerable<TransmitterMetadata> ITransmitterService.GetTransmittersByManufactureId(string id)
        {
            return GetTransmittersByManufactureId(id);
        }

        /// <inheritdoc cref="ITransmitterService.LoadAsync"/>
        Task<bool> ITransmitterService.LoadAsync()
        {
            // The result is always true, whatever was loaded.
            return LoadAsync();
        }
        #endregion
    }
}
