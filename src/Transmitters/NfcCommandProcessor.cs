/*
 * Drives a transmitter over NFC through one of two paths, chosen per call by GetIsOnlineAsync.
 * When the device reports itself online, commands go through a 64-byte mailbox at pages 240–255 of
 * sector 0 via RunCommandAsync, which writes the command, waits, reads the reply and throws
 * NfcException unless the reply is a matching success. When the device is offline, sector 1 holds
 * the device's configuration in pages 128–255 (the read section) and a pending request in pages
 * 0–127 (the write section). Offline operations merge those two sections and check passwords
 * against a SHA-1 digest in the read section's header. Online operations that get ModeLocked or
 * PasswordProtected send the unlock command with the password and then repeat the operation; a
 * null or empty password counts as "0000".
 */
using MineTra.Data;
using MineTra.Services;
using MineTra.Utilities;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace MineTra.Transmitters
{
	public class NfcCommandProcessor : INfcCommandProcessor
	{
		/// <summary>
		/// Command identifiers go into byte 0 of the command block. The device echoes the id in its
		/// response, and RunCommandAsync rejects any reply whose id differs.
		/// </summary>
		public const byte ApiVersionCommand = 0xfe;
		public const byte ReadConfigurationCommand = 0x41;
		public const byte WriteConfigurationCommand = 0x40;
		public const byte ResetToDefaultCommand = 0x0c;
		public const byte ManufactureIdCommand = 0xff;
		public const byte LogCommand = 0x02;
		public const byte DeviceStatusCommand = 0x01;
		public const byte UnlockDeviceCommand = 0x08;
		public const byte ChangePasswordCommand = 0x07;
		public const byte SimulateCommand = 0x42;

		/// <summary>
		/// GetMonitoringDataFromLog scans the log for the record with this tag and this units code,
		/// and that record carries the loop current.
		/// </summary>
		private const byte DynamicVariableLoopCurrent = 0;
		private const byte MicroAmpere = 39;

		/// <summary>
		/// Passwords are sent and hashed as exactly 8 ASCII bytes, padded with zeros. The online
		/// commands reject longer passwords before sending anything.
		/// </summary>
		private const int PasswordLength = 8;
		/// <summary>
		/// The command mailbox holds one command byte and up to 63 parameter bytes.
		/// </summary>
		private const int CommandSectionSize = 64;
		private const byte SystemRegister = 0xec;

		public NfcCommandProcessor(string manufactureId)
		{
			this.ManufactureId = manufactureId;
		}

		public string ManufactureId { get; private set; }

		public Task<bool> IsOnlineAsync(NfcDeviceBase device)
		{
			return GetIsOnlineAsync(device);
		}

		/// <summary>
		/// Online, this asks the device to refresh its configuration, reads it, and adds
		/// temperature and loop voltage when it can. Offline, it rebuilds the result from the two
		/// sector-1 sections.
		/// </summary>
		public async Task<NfcReadConfigurationResult> ReadConfigurationAsync(NfcDeviceBase device, string password)
		{
			if (await GetIsOnlineAsync(device))
			{
				try
				{
					var configuration = await ReadConfigurationOnlineAsync(device, password);
					// Status failures are swallowed inside this call, so the configuration is
					// still returned, just without temperature or voltage.
					await TryUpdateConfigurationWithDeviceStatusDataAsync(device, configuration, password);
					return new NfcReadConfigurationResult(configuration, true);
				}
				catch (Java.IO.IOException)
				{
					throw;
				}
			}
			return await ReadConfigurationOfflineAsync(device, password);
		}

		/// <summary>
		/// Online, the caller's configuration is merged with the device's, checked for write
		/// protection, written to sector 1 and committed with command 0x40. Offline, it is staged
		/// in the write section after a password check.
		/// </summary>
		public async Task WriteConfigurationAsync(NfcDeviceBase device, INfcTransmitterConfiguration configuration, string password)
		{
			if (await GetIsOnlineAsync(device))
			{
				try
				{
					var deviceConfiguration = await ReadConfigurationOnlineAsync(device, password);
					// IsWriteDisabled is checked only after UpdateFromTransmitter has applied the
					// configuration read from the device.
					configuration.UpdateFromTransmitter(deviceConfiguration);
					if (configuration.IsWriteDisabled)
					{
						// The catch below also receives this exception; because its code is
						// WriteProtected, it is rethrown unchanged.
						throw new NfcException(new NfcResponse(ResponseCode.WriteProtected, WriteConfigurationCommand, null));
					}
					await WriteConfigurationOnlineAsync(device, configuration);
				}
				catch (NfcException e)
				{
					// For these two codes the device is unlocked and the write is sent again,
					// without re-reading the device configuration first.
					if (e.Response.ResponseCode == ResponseCode.ModeLocked || e.Response.ResponseCode == ResponseCode.PasswordProtected)
					{
						await this.UnlockAsync(device, password);
						await WriteConfigurationOnlineAsync(device, configuration);
					}
					else
					{
						throw;
					}
				}
				catch (Java.IO.IOException)
				{
					throw;
				}
			}
			else
			{
				// The offline path needs the concrete NfcTransmitterConfiguration type; any other
				// implementation becomes null here.
				var configurationToWrite = configuration as NfcTransmitterConfiguration;
				await WriteConfigurationOfflineAsync(device, configurationToWrite, password);
			}
		}

		public async Task ResetToDefaultAsync(NfcDeviceBase device, String password)
		{
			if (await GetIsOnlineAsync(device))
			{
				try
				{
					await RunCommandAsync(device, ResetToDefaultCommand);
				}
				catch (NfcException e)
				{
					if (e.Response.ResponseCode == ResponseCode.ModeLocked || e.Response.ResponseCode == ResponseCode.PasswordProtected)
					{
						await this.UnlockAsync(device, password);
						// After unlocking, the whole operation runs again from the start,
						// including the online check.
						await this.ResetToDefaultAsync(device, password);
					}
					else
					{
						throw;
					}
				}
			}
			else
			{
				await ResetToDefaultOfflineAsync(device, password);
			}
		}

		public async Task<DeviceStatusData> GetDeviceStatusAsync(NfcDeviceBase device, string password)
		{
			if (await GetIsOnlineAsync(device))
			{
				try
				{
					return await GetDeviceStatusOnlineAsync(device, password);
				}
				catch (NfcException e)
				{
					if (e.Response.ResponseCode == ResponseCode.ModeLocked || e.Response.ResponseCode == ResponseCode.PasswordProtected)
					{
						await this.UnlockAsync(device, password);
						return await GetDeviceStatusOnlineAsync(device, password);
					}
					throw;
				}
				catch (Java.IO.IOException)
				{
					throw;
				}
			}
			throw new NotImplementedException("Device Status does not work offline");
		}

		public async Task ChangePasswordAsync(NfcDeviceBase device, string password, string newPassword)
		{
			if (await GetIsOnlineAsync(device))
			{
				// Null or empty passwords become "0000" before the length check and the padding.
				password = GetActualPassword(password);
				newPassword = GetActualPassword(newPassword);

				if (password.Length > PasswordLength || newPassword.Length > PasswordLength)
				{
					throw new ArgumentOutOfRangeException("Passwords can have a maximum of 8 characters");
				}

				// Each password becomes 8 ASCII bytes padded with zeros, e.g. "0000" → 30 30 30 30
				// 00 00 00 00. The 16 parameter bytes are the old password followed by the new
				// one.
				var oldPass = BufferUtil.Pad(Encoding.ASCII.GetBytes(password), PasswordLength, 0);
				var newPass = BufferUtil.Pad(Encoding.ASCII.GetBytes(newPassword), PasswordLength, 0);

				var parameters = new byte[PasswordLength * 2];
				Buffer.BlockCopy(oldPass, 0, parameters, 0, PasswordLength);
				Buffer.BlockCopy(newPass, 0, parameters, PasswordLength, PasswordLength);

				await RunCommandAsync(device, ChangePasswordCommand, parameters);
			}
			else
			{
				await this.ChangePasswordOfflineAsync(device, password, newPassword);
			}
		}

		public async Task StartSimulationAsync(NfcDeviceBase device, double current)
		{
			if (await GetIsOnlineAsync(device))
			{
				// Worked example: current 4.5 gives 4500, so highByte = 4500 / 256 = 17 and
				// lowByte = 4500 % 256 = 148. The parameters sent are {1, 148, 17}.
				int microAmperes = (int)(current * 1000);
				byte highByte = (byte)(microAmperes / 256);
				byte lowByte = (byte)(microAmperes % 256);
				byte precision = 1; // micro amperes
				// The parameter layout is the precision byte, then the value with its low byte
				// first.
				var parameters = new byte[] { precision, lowByte, highByte };
				await RunCommandAsync(device, SimulateCommand, parameters);
			}
			else
			{
				throw new NotImplementedException("Simulation not supported in offline mode");
			}
		}

		public async Task StopSimulationAsync(NfcDeviceBase device)
		{
			if (await GetIsOnlineAsync(device))
			{
				byte mode = 0x00; // stop
				var parameters = new byte[] { mode };
				await RunCommandAsync(device, SimulateCommand, parameters);
			}
			else
			{
				throw new NotImplementedException("Simulation not supported in offline mode");
			}
		}

		/// <summary>
		/// The API version is read first and the log second. Status is taken from the latest
		/// response, and a lock error unlocks and then restarts the whole sequence.
		/// </summary>
		public async Task<MonitoringData> GetMonitoringDataAsync(NfcDeviceBase device, string password)
		{
			try
			{
				MonitoringData monitoringData = new MonitoringData();

				NfcResponse response = await RunCommandAsync(device, ApiVersionCommand);
				monitoringData.Status = response.DeviceStatus;

				if (response.ResponseCode != ResponseCode.Success)
				{
					return monitoringData;
				}

				// The reply text becomes "major.minor", and "1.0" is the fallback for anything
				// unusable.
				string apiVersion = GetApiVersion(response.Data);

				response = await RunCommandAsync(device, LogCommand);
				monitoringData.Status = response.DeviceStatus;

				if (response.ResponseCode != ResponseCode.Success)
				{
					return monitoringData;
				}

				GetMonitoringDataFromLog(monitoringData, apiVersion, response.Data);

				return monitoringData;
			}
			catch (NfcException e)
			{
				if (e.Response.ResponseCode == ResponseCode.ModeLocked || e.Response.ResponseCode == ResponseCode.PasswordProtected)
				{
					await this.UnlockAsync(device, password);
					return await GetMonitoringDataAsync(device, password);
				}
				throw;
			}
		}

		/// <summary>
		/// This decodes two unsigned 16-bit values. The first is loop voltage in thousandths (e.g.
		/// 24000 → 24.0) and the second is the temperature as read; with no reply data both keep
		/// their defaults.
		/// </summary>
		private async Task<DeviceStatusData> GetDeviceStatusOnlineAsync(NfcDeviceBase device, string password)
		{
			await device.SelectSectorAsync(0);
			var response = await RunCommandAsync(device, DeviceStatusCommand);
			DeviceStatusData deviceStatusData = new DeviceStatusData();
			if (response.Data != null)
			{
				using (var reader = new ByteReader(response.Data))
				{
					deviceStatusData.LoopVoltage = reader.ReadUint16() / 1000.0;
					deviceStatusData.DeviceTemperature = reader.ReadUint16();
				}
			}
			return deviceStatusData;
		}

		/// <summary>
		/// The password goes out as 8 zero-padded ASCII bytes. A rejected password surfaces as an
		/// NfcException from RunCommandAsync.
		/// </summary>
		private async Task UnlockAsync(NfcDeviceBase device, string password)
		{
			password = GetActualPassword(password);

			if (password.Length > PasswordLength)
			{
				throw new ArgumentOutOfRangeException("Passwords can have a maximum of 8 characters");
			}

			var passBytes = BufferUtil.Pad(Encoding.ASCII.GetBytes(password), PasswordLength, 0);
			await RunCommandAsync(device, UnlockDeviceCommand, passBytes);
		}

		/// <summary>
		/// Every online command follows this cycle: select sector 0, write a 64-byte block to pages
		/// 240–255, wait, then read the same pages back as the response. Only successful responses
		/// are returned.
		/// </summary>
		public static async Task<NfcResponse> RunCommandAsync(NfcDeviceBase device, byte commandId, byte[] commandParameters = null, int millisecondDelay = 500)
		{
			await device.SelectSectorAsync(0);

			byte[] block;
			if (commandParameters == null)
			{
				block = BufferUtil.Pad(new byte[] { commandId }, CommandSectionSize, 0);
			}
			else
			{
				// The command parameters space is max 63 bytes
				block = new byte[CommandSectionSize];
				block[0] = commandId;
				// Parameters longer than 63 bytes don't fit in the block, so BlockCopy throws
				// ArgumentException.
				Buffer.BlockCopy(commandParameters, 0, block, 1, commandParameters.Length);
				BufferUtil.Fill(block, 1 + commandParameters.Length, CommandSectionSize, 0);
			}

			await device.WritePagesAsync(240, 255, block); // command: page(64) @ address(240)

			// The delay gives the device time to process the command before its response is read
			// from the same pages; the configuration write passes 1000 ms.
			await Task.Delay(millisecondDelay);

			var response = NfcResponse.Parse(await device.ReadPagesAsync(240, 255));

			// A missing, mismatched or unsuccessful reply throws. When the reply can't be parsed
			// at all, the exception carries InvalidFormat with the sent command id.
			if (response == null || response.CommandId != commandId || response.ResponseCode != ResponseCode.Success)
			{
				throw new NfcException(response ?? new NfcResponse(ResponseCode.InvalidFormat, commandId, null));
			}

			return response;
		}

		public static async Task<string> GetManufactureIdAsync(NfcDeviceBase device)
		{
			if (await GetIsOnlineAsync(device))
			{
				try
				{
					NfcResponse response = await RunCommandAsync(device, NfcCommandProcessor.ManufactureIdCommand);
					// The id is the first 6 reply bytes, with trailing NULs removed.
					return Encoding.ASCII.GetString(response.Data, 0, 6).TrimEnd('\0');
				}
				catch (Exception)
				{
					// fall back to reading the configuration section
				}
			}

			// Any online failure falls through to here. Byte 0 of the read section is skipped and
			// bytes 1–6 hold the id, so fewer than 7 bytes yields null.
			await device.SelectSectorAsync(1);
			var rawData = await device.ReadPagesFastAsync(128, 255);
			if (rawData == null || rawData.Length < 7)
			{
				return null;
			}
			return Encoding.ASCII.GetString(rawData, 1, 6).TrimEnd('\0');
		}

		private async Task TryUpdateConfigurationWithDeviceStatusDataAsync(NfcDeviceBase device, NfcTransmitterConfiguration configuration, String password)
		{
			try
			{
				// GetDeviceStatusAsync throws NotImplementedException when offline; the empty
				// catch swallows that along with every other failure.
				var deviceStatusData = await GetDeviceStatusAsync(device, password);
				configuration.Temperature = deviceStatusData.DeviceTemperature;
				configuration.LoopVoltage = deviceStatusData.LoopVoltage;
			}
			catch
			{ }
		}

		/// <summary>
		/// The configuration is merged and password-checked against both sections, then written
		/// into the write section. After that it is read back and compared, and a mismatch throws.
		/// </summary>
		private static async Task WriteConfigurationOfflineAsync(NfcDeviceBase device, NfcTransmitterConfiguration configuration, String password)
		{
			await UpdateConfigOfflineForWriteAsync(device, configuration, password);

			if (configuration.IsWriteDisabled)
			{
				throw new NfcException(new NfcResponse(ResponseCode.WriteProtected, WriteConfigurationCommand, null));
			}

			await device.SelectSectorAsync(1);
			var configData = configuration.ToArray(false);
			await device.WritePagesAsync(0, 127, configData);
			await Task.Delay(500); // Wait for the device to process the configuration
			// The sector is selected again before the read-back; if the read-back differs from the
			// serialised configuration, the write counts as failed.
			await device.SelectSectorAsync(1);
			var writtenData = await device.ReadPagesFastAsync(0, 127);
			if (!configuration.TransmitterDataEquals(writtenData))
			{
				throw new Exception("Data not written in offline mode");
			}
		}

		/// <summary>
		/// The read-section configuration is copied, marked as a reset request and written into the
		/// write section. The password parameter is not used.
		/// </summary>
		public async Task ResetToDefaultOfflineAsync(NfcDeviceBase device, string password)
		{
			await device.SelectSectorAsync(1);
			var configuration = await GetReadSectionConfigurationAsync(device);
			configuration.SetResetToDefaultCommand();
			var configData = configuration.ToArray(false);
			await device.WritePagesAsync(0, 127, configData);
		}

		/// <summary>
		/// The base configuration comes from the read section when no request is pending, or from
		/// the write section when a request is pending. A pending password change keeps its old
		/// password, so the new request replaces it.
		/// </summary>
		private async Task ChangePasswordOfflineAsync(NfcDeviceBase device, string password, string newPassword)
		{
			await device.SelectSectorAsync(1);
			NfcTransmitterConfiguration readSectionConfig = await GetReadSectionConfigurationAsync(device);
			NfcTransmitterConfiguration writeSectionConfig = await GetWriteSectionConfigurationAsync(device, readSectionConfig.Factory);
			NfcTransmitterConfiguration config;
			if (writeSectionConfig == null)
			{
				if (!IsValidPassword(readSectionConfig, password))
				{
					// An invalid password is retried as the default: "" becomes "0000" through
					// GetActualPassword, and InvalidPassword is thrown only if that fails too.
					password = "";
					ValidatePassword(readSectionConfig, password);
				}
				config = readSectionConfig;
				config.SetWriteCommand(GetActualPassword(password), GetActualPassword(newPassword));
			}
			else if (writeSectionConfig.Header.NewPassword == null || writeSectionConfig.Header.OldPassword == null)
			{
				if (!IsValidPassword(readSectionConfig, password))
				{
					password = "";
					ValidatePassword(readSectionConfig, password);
				}
				config = writeSectionConfig;
				config.SetWriteCommand(GetActualPassword(password), GetActualPassword(newPassword));
			}
			else
			{
				// A pending password change exists, so its old password must verify against the
				// read section's digest.
				ValidatePassword(readSectionConfig, writeSectionConfig.Header.OldPassword);
				config = writeSectionConfig;
				config.SetWriteCommand(writeSectionConfig.Header.OldPassword, GetActualPassword(newPassword));
			}
			var configData = config.ToArray(false);
			await device.WritePagesAsync(0, 127, configData);
		}

		/// <summary>
		/// The same three cases as ChangePasswordOfflineAsync, except that a pending reset is
		/// treated like no request. That case merges from the read section and sets no new
		/// password.
		/// </summary>
		private static async Task UpdateConfigOfflineForWriteAsync(NfcDeviceBase device, NfcTransmitterConfiguration configuration, String password)
		{
			await device.SelectSectorAsync(1);
			var readSectionConfig = await GetReadSectionConfigurationAsync(device);
			var writeSectionConfig = await GetWriteSectionConfigurationAsync(device, readSectionConfig.Factory);
			if (null == writeSectionConfig || ResetToDefaultCommand == writeSectionConfig.Header.Command)
			{
				if (!IsValidPassword(readSectionConfig, password))
				{
					password = "";
					ValidatePassword(readSectionConfig, password);
				}
				configuration.UpdateFromTransmitter(readSectionConfig);
				configuration.SetWriteCommand(GetActualPassword(password), null);
			}
			else if (writeSectionConfig.Header.NewPassword == null || writeSectionConfig.Header.OldPassword == null)
			{
				if (!IsValidPassword(readSectionConfig, password))
				{
					password = "";
					ValidatePassword(readSectionConfig, password);
				}
				configuration.UpdateFromTransmitter(writeSectionConfig);
				configuration.SetWriteCommand(GetActualPassword(password), null);
			}
			else
			{
				ValidatePassword(readSectionConfig, writeSectionConfig.Header.OldPassword);
				// The caller's password must equal the pending new password; otherwise
				// InvalidPassword is thrown and nothing is merged.
				if (GetActualPassword(password) != writeSectionConfig.Header.NewPassword)
				{
					throw new NfcException(new NfcResponse(ResponseCode.InvalidPassword, WriteConfigurationCommand, null));
				}
				configuration.UpdateFromTransmitter(writeSectionConfig);
				configuration.SetWriteCommand(writeSectionConfig.Header.OldPassword, writeSectionConfig.Header.NewPassword);
			}
		}

		/// <summary>
		/// Parses the write section (pages 0–127) into header and user parts and reuses the read
		/// section's factory data. It returns null when no write or reset request is pending or
		/// when parsing fails.
		/// </summary>
		private static async Task<NfcTransmitterConfiguration> GetWriteSectionConfigurationAsync(NfcDeviceBase device, NfcTransmitterConfiguration.ConfigurationFactory factory)
		{
			var data = await device.ReadPagesFastAsync(0, 127);

			if (!IsHeaderWrittenTo(data))
			{
				return null;
			}

			try
			{
				NfcTransmitterConfiguration.ConfigurationHeader configurationHeader;
				NfcTransmitterConfiguration.ConfigurationUser configurationUser;
				using (var reader = new ByteReader(data))
				{
					configurationHeader = new NfcTransmitterConfiguration.ConfigurationHeader(reader);
					configurationUser = new NfcTransmitterConfiguration.ConfigurationUser(reader);
				}
				return new NfcTransmitterConfiguration(configurationHeader, configurationUser, factory);
			}
			catch
			{
				return null;
			}
		}

		private static async Task<NfcTransmitterConfiguration> GetReadSectionConfigurationAsync(NfcDeviceBase device)
		{
			var data = await device.ReadPagesFastAsync(128, 255);
			return new NfcTransmitterConfiguration(data);
		}

		/// <summary>
		/// The SHA-1 input is the password as 8 ASCII bytes, then the user config counter as 32
		/// bits, then the serial number as 16 ASCII bytes. A different counter or serial number
		/// gives a different digest for the same password.
		/// </summary>
		private static Boolean IsValidPassword(NfcTransmitterConfiguration configuration, String password)
		{
			String passwordToUse = GetActualPassword(password);
			byte[] hashInput;
			using (ByteWriter byteWriter = new ByteWriter())
			{
				byteWriter.WriteASCIIString(passwordToUse, PasswordLength);
				byteWriter.WriteUint32(configuration.User.ConfigCounter);
				byteWriter.WriteASCIIString(configuration.Factory.SerialNumber, 16);
				hashInput = byteWriter.ToArray();
			}

			SHA1 hasher = new SHA1CryptoServiceProvider();
			byte[] hashedPassword = hasher.ComputeHash(hashInput);

			// The read section header's command argument holds the expected digest; SequenceEqual
			// also requires the lengths to match.
			return hashedPassword.SequenceEqual(configuration.Header.CommandArgument);
		}

		private static void ValidatePassword(NfcTransmitterConfiguration configuration, String password)
		{
			if (!IsValidPassword(configuration, password)) {
				throw new NfcException(new NfcResponse(ResponseCode.InvalidPassword, WriteConfigurationCommand, null));
			}
		}

		/// <summary>
		/// Example: a first register byte of 0x40 means online, and 0x00 means offline.
		/// </summary>
		public static async Task<Boolean> GetIsOnlineAsync(NfcDeviceBase device)
		{
			await Task.Delay(25); // Make sure there are no pending transmissions on the link
			await device.SelectSectorAsync(0);
			var systemRegisterData = await device.ReadPagesAsync(SystemRegister); // system register is page(236) @ address(0)
			return ((systemRegisterData[0] & CommandSectionSize) != 0); // bit[6] is the ONLINE flag
		}

		/// <summary>
		/// Online writes serialise with ToArray(true) into sector 1, then command 0x40 asks the
		/// device to apply them, using the longer 1000 ms wait.
		/// </summary>
		private static async Task WriteConfigurationOnlineAsync(NfcDeviceBase device, INfcTransmitterConfiguration configuration)
		{
			await device.SelectSectorAsync(1); // configuration
			var configData = configuration.ToArray(true);
			await device.WritePagesAsync(0, 127, configData);
			await RunCommandAsync(device, WriteConfigurationCommand, null, 1000); // Command:0x40
		}

		/// <summary>
		/// Examples: "1.2.3" → "1.2", "01.02.7" → "1.2", "1.2" → "1.0" (fewer than three parts),
		/// and "a.b.c" → "1.0" (parse fails).
		/// </summary>
		private string GetApiVersion(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return "1.0";
			}
			using (var reader = new ByteReader(data))
			{
				var parts = reader.ReadASCIIString(data.Length).Split('.');
				if (parts.Length < 3)
				{
					return "1.0";
				}
				try
				{
					return string.Format("{0}.{1}", int.Parse(parts[0]), int.Parse(parts[1]));
				}
				catch
				{
					return "1.0";
				}
			}
		}

		/// <summary>
		/// Command 0x41 comes first, so the read section is refreshed before it is read. A lock
		/// error unlocks and then retries by recursion.
		/// </summary>
		private async Task<NfcTransmitterConfiguration> ReadConfigurationOnlineAsync(NfcDeviceBase device, String password)
		{
			try
			{
				await RunCommandAsync(device, ReadConfigurationCommand); // Command:0x41
				await device.SelectSectorAsync(1);
				var data = await device.ReadPagesFastAsync(128, 255); // configuration index
				return new NfcTransmitterConfiguration(data);
			}
			catch (NfcException e)
			{
				if (e.Response.ResponseCode == ResponseCode.ModeLocked || e.Response.ResponseCode == ResponseCode.PasswordProtected)
				{
					await this.UnlockAsync(device, password);
					return await ReadConfigurationOnlineAsync(device, password);
				}	
				throw;
			}
		}

		private async Task<NfcReadConfigurationResult> ReadConfigurationOfflineAsync(NfcDeviceBase device, string password)
		{
			await device.SelectSectorAsync(1);
			NfcTransmitterConfiguration writeSectionConfig = null;
			NfcTransmitterConfiguration readSectionConfig = await GetReadSectionConfigurationAsync(device);
			try
			{
				// Parse failures already return null inside this call; an
				// InvalidOperationException is also treated as no pending request.
				writeSectionConfig = await GetWriteSectionConfigurationAsync(device, readSectionConfig.Factory);
			}
			catch (InvalidOperationException)
			{
			}

			if (writeSectionConfig == null)
			{
				return new NfcReadConfigurationResult(readSectionConfig, true);
			}
			// A pending reset returns the read section with the flag false, and any other pending
			// request returns the write section with the flag true.
			if (ResetToDefaultCommand == writeSectionConfig.Header.Command) {
				return new NfcReadConfigurationResult(readSectionConfig, false);
			}
			return new NfcReadConfigurationResult(writeSectionConfig, true);
		}

		private static Boolean IsHeaderWrittenTo(byte[] configuration)
		{
			using (var reader = new ByteReader(configuration))
			{
				try
				{
					var header = new NfcTransmitterConfiguration.ConfigurationHeader(reader);
					// This accepts a header holding either a pending write or a pending reset;
					// anything else means the write section holds no request.
					return header.Command == WriteConfigurationCommand || header.Command == ResetToDefaultCommand;
				}
				catch
				{
					// Data that can't be parsed as a header counts as no pending request.
					return false;
				}
			}
		}

		/// <summary>
		/// The fields ahead of the value are skipped: two 32-bit values and two bytes, so the float
		/// sits at offset 10. Then two bytes and a 32-bit value are skipped before the record list
		/// starts at offset 20.
		/// </summary>
		private void GetMonitoringDataFromLog(MonitoringData monitoringData, String apiVersion, byte[] logData)
		{
			using (var logDataReader = new ByteReader(logData))
			{
				logDataReader.ReadUint32();
				logDataReader.ReadUint32();
				logDataReader.ReadByte();
				logDataReader.ReadByte();
				monitoringData.Data = logDataReader.ReadFloat();
				logDataReader.ReadByte();
				logDataReader.ReadByte();
				logDataReader.ReadInt32();
				monitoringData.Current = 0;


				try
				{
					byte dynamicVariablesLoopCurrent;
					int loopCurrent;
					byte unitsCode;
					// Each record is 6 bytes (tag, units code, signed 32-bit value). Reading past
					// the end throws, which is swallowed and leaves Current at 0.
					do
					{
						dynamicVariablesLoopCurrent = logDataReader.ReadByte();
						unitsCode = logDataReader.ReadByte();
						loopCurrent = logDataReader.ReadInt32();
					}
					while((dynamicVariablesLoopCurrent != DynamicVariableLoopCurrent) || (unitsCode != MicroAmpere));
					// Example: a value of 12000 gives a Current of 12.0.
					monitoringData.Current = loopCurrent / 1000.0;
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Null and empty map to the same default, so both authenticate the same way online and
		/// offline.
		/// </summary>
		private static string GetActualPassword(string password)
		{
			if (string.IsNullOrEmpty(password))
			{
				return "0000";
			}
			return password;
		}
	}
}
