/*
 * Models one radio-linked label device and turns requests for it (images, LED, sound, NFC writes,
 * settings, association, resets, firmware) into byte-packed EslCmd payloads that are queued on its
 * EbsBaseStation. Every outgoing command passes through SendCommandToEbs, which restarts CmdStart
 * and ORs an EslCmdFlag into WaitResponse. ProcessEslCommand then parses each reply from the
 * label, clears the matching flag and raises the matching base-station event. Images are rendered,
 * split into colour layers and packed into numbered packets per EslImage; they are sent one image
 * at a time, each followed by a verify request. Polls drive retries through PollsReceived, and
 * CheckPollTimeout and CheckCommandTimeouts give up on silent labels, with shared state kept in
 * Settings, Statusses and the image list, mostly behind rwLock.
 */
using ImageManipulation;

using System.Drawing;

using PointF = SkiaSharp.SKPoint;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;

using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Mivanix.EslControl
{
	/// <summary>
	/// _MAC is assigned only in the constructors, so an instance stays bound to one address. The
	/// base station can change: ProcessEslCommand assigns the station that delivered each reply
	/// through the internal BaseStation setter.
	/// </summary>
	internal class RfEslLabel : EslLabel, IDisposable
	{
		#region [ Constructors ]
		/// <summary>
		/// Looks up the variant, and whether an external 32 kHz crystal is fitted, from the address
		/// alone. The crystal flag later selects FIRMWARE_UPDATE_REQ or FIRMWARE_UPDATE_REQ_OLD and
		/// the firmware version limits in FirmwareUpdate. A null base station leaves Channel null.
		/// </summary>
		public RfEslLabel( EbsBaseStation base_station, MAC_Address address )
		{
			_BaseStation = base_station;
			_MAC = address;
			Statusses.Variant = EslNetworkController.EslVariantByAddress( _MAC );
			_HasExt32kHz = EslNetworkController.EslHasExt32kHzCrystal( _MAC );
			Statusses.BaseStation = base_station;
			Statusses.Channel = base_station?.Channel;
		}

		/// <summary>
		/// Creates a label with no base station. Every request method that checks _BaseStation
		/// returns early, or returns 0, until one is assigned. _HasExt32kHz keeps its default of
		/// false here.
		/// </summary>
		public RfEslLabel( MAC_Address address )
		{
			_BaseStation = null;
			_MAC = address;
			Statusses.Variant = EslNetworkController.EslVariantByAddress( address );
			Statusses.BaseStation = null;
			Statusses.Channel = null;
		}

		/// <summary>
		/// Takes the variant from the caller instead of from the address lookup. _HasExt32kHz is
		/// not looked up and stays false, so firmware requests use the old command id.
		/// </summary>
		public RfEslLabel( EbsBaseStation base_station, MAC_Address address, EslVariant Variant )
		{
			_BaseStation = base_station;
			_MAC = address;
			Statusses.Variant = Variant;
			Statusses.BaseStation = base_station;
			Statusses.Channel = base_station?.Channel;
		}
		#endregion

		#region [ Public Methods ]
		/// <summary>
		/// Same as RequestSettings: an empty INFO query whose reply is parsed into the status
		/// fields by the INFO case of ProcessEslCommand.
		/// </summary>
		public void RequestStatus()
		{
			RequestSettings();
		}

		/// <summary>
		/// Returns the sound id written into the payload, or 0 when no base station is attached.
		/// The id counter skips 0, so a result of 0 always means nothing was sent.
		/// </summary>
		public byte Sound( ushort Duration, SoundVolume Volume, List<ushort> Tones )
		{
			return RequestSound( Duration, (byte)Volume, Tones );
		}

		public byte MidiSound( ushort Duration, SoundVolume Volume, List<EslMidiSoundOptionType> Tones )
		{
			return RequestMidiSound( Duration, (byte)Volume, Tones );
		}

		/// <summary>
		/// block_offset is truncated to a byte, so offsets above 255 wrap; 256 becomes block 0.
		/// </summary>
		public byte NfcWriteCommand( int block_offset, byte[] Data )
		{
			return RequestNfcWriteCommand( (byte)block_offset, Data );
		}

		/// <summary>
		/// Returns 0 without sending when there is no base station or the colour is NONE. Otherwise
		/// it returns the LED id from RequestLedCommand, which is never 0.
		/// </summary>
		public byte LedCommand( byte SettingsSetLED, EslLedMode Mode, EslLedColor Color, ushort Duration, byte Duty_Cycle, ushort Reps, byte Brightness = 0 )
		{
			if( _BaseStation == null || Color == EslLedColor.NONE )
				return 0;

			var ledInfo = new EslLedSettings
			{
				Mode = Mode,
				Color = Color,
				DutyCycle = Duty_Cycle,
				Period = Duration,
				FlashCount = Reps,
				Brightness = Brightness
			};

			return RequestLedCommand( SettingsSetLED, ledInfo );
		}

		/// <summary>
		/// Wraps the loose arguments in an InputResponseType and delegates. The nullable action and
		/// colours decide which of the two payload layouts the overload below uses.
		/// </summary>
		public byte InputResponse( byte evt, byte ackNak, uint seqNumber, uint control, byte? action, EslLedColor? successColor, EslLedColor? failColor )
		{
			var resp = new InputResponseType
			{
				Event = evt,
				AckNak = ackNak,
				SeqNumber = seqNumber,
				Control = control,
				Action = action,
				SuccessColor = successColor,
				FailColor = failColor,
			};

			return InputResponse( resp );
		}

		/// <summary>
		/// Builds the INPUT_EVENT reply. With no action and no success colour, the 10-byte layout
		/// is event, ack/nak, sequence number and control word, both words written big-endian byte
		/// by byte. Otherwise the 8-byte layout replaces the control word with an action byte (255
		/// when null) and one colour byte: the success colour in the low nibble (15 when null) and
		/// the fail colour in the high nibble (1 when null). Returns resp.Event, or 0 without a
		/// base station.
		/// </summary>
		public byte InputResponse( InputResponseType resp )
		{
			if( _BaseStation == null )
				return 0;

			EslNetworkController.LogMessage( this, string.Format( "InputResponse(" + resp.Event + ", " + resp.AckNak + ", {0:X08}, {1:X08})", resp.SeqNumber, resp.Control ) );

			EslCmd cmd = new EslCmd( MAC, EslCmdId.INPUT_EVENT );

			LastInputResponse = resp;

			cmd.Data = ( resp.Action != null || resp.SuccessColor != null ) ? new byte[ 8 ] : new byte[ 10 ];
			cmd.Data[ 0 ] = resp.Event;
			cmd.Data[ 1 ] = resp.AckNak;
			// The sequence number goes out most significant byte first: 0x01020304 gives 01 02 03
			// 04 in bytes 2 to 5.
			cmd.Data[ 2 ] = (byte)( resp.SeqNumber >> 24 );
			cmd.Data[ 3 ] = (byte)( resp.SeqNumber >> 16 );
			cmd.Data[ 4 ] = (byte)( resp.SeqNumber >> 8 );
			cmd.Data[ 5 ] = (byte)( resp.SeqNumber );

			if( resp.Action == null && resp.SuccessColor == null )
			{
				cmd.Data[ 6 ] = (byte)( resp.Control >> 24 );
				cmd.Data[ 7 ] = (byte)( resp.Control >> 16 );
				cmd.Data[ 8 ] = (byte)( resp.Control >> 8 );
				cmd.Data[ 9 ] = (byte)( resp.Control );
			}
			else
			{
				cmd.Data[ 6 ] = resp.Action != null ? resp.Action.Value : (byte)255;
				// The full RED|GREEN|BLUE|DOUBLE combination is collapsed to DOUBLE alone before
				// it is packed into a four-bit field.
				if( resp.SuccessColor == ( EslLedColor.RED | EslLedColor.GREEN | EslLedColor.BLUE | EslLedColor.DOUBLE ) )
					resp.SuccessColor = EslLedColor.DOUBLE;
				if( resp.FailColor == ( EslLedColor.RED | EslLedColor.GREEN | EslLedColor.BLUE | EslLedColor.DOUBLE ) )
					resp.FailColor = EslLedColor.DOUBLE;
				cmd.Data[ 7 ] = resp.SuccessColor != null ? (byte)resp.SuccessColor.Value : (byte)15;
				// The fail colour is shifted into the high nibble, and the final byte cast keeps
				// only its low four bits. With both colours null the byte is 15 | 0x10 = 0x1F.
				cmd.Data[ 7 ] |= (byte)(resp.FailColor != null ? (byte)resp.FailColor.Value << 4 : 1 << 4);
			}

			SendCommandToEbs( cmd );

			return resp.Event;
		}

		/// <summary>
		/// Sends the new address in reverse byte order inside an 8-byte ADDR_CHANGE payload; a null
		/// address sends nothing. The RequestAddressChange flag lets the ADDR_CHANGE reply report
		/// ADDRESS_CHANGED for an 8-byte reply or COMMAND_FAILURE otherwise, after which the label
		/// is treated as disassociated.
		/// </summary>
		public void RequestAddressChange( MAC_Address Address )
		{
			if( Address == null )
				return;

			EslNetworkController.LogMessage( this, "RequestAddressChange(" + Address + ")" );
			EslCmd cmd;
			int index;

			cmd = new EslCmd( MAC, EslCmdId.ADDR_CHANGE );
			cmd.Data = new byte[ 8 ];
			index = 0;
			Address.CopyToRev( cmd.Data, ref index );
			SendCommandToEbs( cmd, EslCmdFlag.RequestAddressChange );
		}

		/// <summary>
		/// An INFO command with no data asks the label for its status. The RequestSetting flag
		/// makes the INFO handler raise OnEslCommandCompleteEvent once the reply is parsed.
		/// </summary>
		public void RequestSettings()
		{
			EslNetworkController.LogMessage( this, "RequestSettings()" );
			EslCmd cmd;

			cmd = new EslCmd( MAC, EslCmdId.INFO );
			cmd.Data = new byte[ 0 ];
			SendCommandToEbs( cmd, EslCmdFlag.RequestSetting );
		}

		/// <summary>
		/// Payload layout: sound id, duration big-endian, volume, then each tone as a little-endian
		/// 16-bit value, ended by a 0x0000 tone. Three tones give 4 + (3 + 1) * 2 = 12 bytes.
		/// SoundId is shared with RequestMidiSound and wraps from 255 to 1, skipping 0, because the
		/// peripheral-reply handler compares the reply's first byte with this id.
		/// </summary>
		public byte RequestSound( ushort Duration, byte Volume, List<ushort> Tones )
		{
			if( _BaseStation == null )
				return 0;

			EslNetworkController.LogMessage( this, "RequestSound(" + Duration + ", " + Volume + ", ...)" );

			EslCmd cmd;

			cmd = new EslCmd( MAC, EslCmdId.SOUND_CONTROL_CMD );
			cmd.Data = new byte[ 4 + ( Tones.Count + 1 ) * 2 ];

			SoundId++;
			if( SoundId == 0 )
				SoundId = 1;
			cmd.Data[ 0 ] = SoundId;
			cmd.Data[ 1 ] = (byte)( Duration >> 8 );
			cmd.Data[ 2 ] = (byte)Duration;
			cmd.Data[ 3 ] = Volume;

			for( int i = 0; i < Tones.Count; i++ )
			{
				cmd.Data[ 4 + i * 2 ] = (byte)Tones[ i ];
				cmd.Data[ 5 + i * 2 ] = (byte)( Tones[ i ] >> 8 );
			}

			cmd.Data[ 4 + Tones.Count * 2 ] = 0;
			cmd.Data[ 5 + Tones.Count * 2 ] = 0;

			// Registering before queuing marks the command pending and resets PollsReceived.
			// OnPollEvent and CheckCommandTimeouts can then resend it at
			// RETRY_AFTER_X_POLL_INTERVALS polls if no matching reply arrives.
			AddToPendingPeripheralCmds( cmd );
			SendCommandToEbs( cmd );
			return SoundId;
		}

		/// <summary>
		/// Same header as RequestSound, but each tone takes one byte (the enum value cast to byte)
		/// and the list ends with 0xFF; two tones give 4 + 2 + 1 = 7 bytes. It is filed under
		/// MIDI_SOUND_CMD, so it is tracked apart from plain sound commands even though both draw
		/// ids from SoundId.
		/// </summary>
		public byte RequestMidiSound( ushort Duration, byte Volume, List<EslMidiSoundOptionType> Tones )
		{
			if( _BaseStation == null )
				return 0;

			EslNetworkController.LogMessage( this, "RequestMidiSound(" + Duration + ", " + Volume + ", ...)" );

			EslCmd cmd;

			cmd = new EslCmd( MAC, EslCmdId.MIDI_SOUND_CMD );
			cmd.Data = new byte[ 4 + Tones.Count + 1 ];

			SoundId++;
			if( SoundId == 0 )
				SoundId = 1;
			cmd.Data[ 0 ] = SoundId;
			cmd.Data[ 1 ] = (byte)( Duration >> 8 );
			cmd.Data[ 2 ] = (byte)Duration;
			cmd.Data[ 3 ] = Volume;

			for( int i = 0; i < Tones.Count; i++ )
			{
				cmd.Data[ 4 + i ] = (byte)Tones[ i ];
			}

			cmd.Data[ 4 + Tones.Count ] = (byte)0xFF;

			AddToPendingPeripheralCmds( cmd );
			SendCommandToEbs( cmd );
			return SoundId;
		}

		/// <summary>
		/// Keeps at most one outstanding command per command id. A newer LED command replaces an
		/// unanswered older one, so only the latest is retried, and only a reply echoing its id
		/// completes it. The CommandStatus entry for that id becomes COMMAND_PENDING, and while the
		/// dictionary is non-empty the WaitResponse getter reports PeripheralCmd. Requires
		/// _BaseStation to be non-null, which every caller checks first.
		/// </summary>
		private void AddToPendingPeripheralCmds( EslCmd cmd )
		{
			// Resetting the poll count restarts the retry schedule in OnPollEvent, which resends
			// when the count reaches RETRY_AFTER_X_POLL_INTERVALS.
			PollsReceived = 0;
			lock( PeripheralCmds )
			{
				if( PeripheralCmds.ContainsKey( cmd.CmdId ) )
				{
					PeripheralCmds[ cmd.CmdId ] = cmd;
				}
				else
				{
					PeripheralCmds.Add( cmd.CmdId, cmd );
				}

				if( Statusses.CommandStatus.ContainsKey( (EslCmdType)cmd.CmdId ) )
				{
					Statusses.CommandStatus[ (EslCmdType)cmd.CmdId ] = EslStatus.COMMAND_PENDING;
				}
				else
				{
					Statusses.CommandStatus.Add( (EslCmdType)cmd.CmdId, EslStatus.COMMAND_PENDING );
				}
			}
			_BaseStation.OnCommandPending( this );
		}

		/// <summary>
		/// Splits Data into chunks of at most 96 bytes, each sent as its own NFC_WRITE_CMD with a
		/// fresh NfcId and a block number of block_offset + offset / 16, so blocks count 16-byte
		/// units. For 200 bytes at block 0, the chunks start at blocks 0, 6 and 12 and hold 96, 96
		/// and 8 bytes. Each chunk replaces the previous one in PeripheralCmds, so only the last is
		/// retried or matched. Returns the last NfcId; with empty Data nothing is sent and the
		/// current NfcId is returned.
		/// </summary>
		public byte RequestNfcWriteCommand( byte block_offset, byte[] Data )
		{
			if( _BaseStation == null )
				return 0;

			EslNetworkController.LogMessage( this, "RequestNfcWriteCommand(" + block_offset + ", ...)" );

			for( int offset = 0; offset < Data.Length; offset += 96 )
			{
				EslCmd cmd;

				cmd = new EslCmd( MAC, EslCmdId.NFC_WRITE_CMD );
				cmd.Data = new byte[ 2 + ( Data.Length - offset < 96 ? Data.Length - offset : 96 ) ];
				this.NfcId++;
				if( this.NfcId == 0 )
				{
					this.NfcId = 1;
				}
				cmd.Data[ 0 ] = this.NfcId;
				// The block number is a byte, so it wraps past 255.
				cmd.Data[ 1 ] = (byte)( block_offset + offset / 16 );
				Array.Copy( Data, offset, cmd.Data, 2, cmd.Data.Length - 2 );

				AddToPendingPeripheralCmds( cmd );

				SendCommandToEbs( cmd );
			}
			return NfcId;
		}

		/// <summary>
		/// Builds an 11-byte LED_CONTROL_CMD: LED id, SettingsSetLED, a zero byte, a 16-bit
		/// colour-and-mode word, duty cycle, period, flash count and brightness.
		/// VerifyLedModeAndBrightness normalises the settings first, and the normalised mode and
		/// colour are stored in LedMode and LedColor before sending. Returns the LED id, which is
		/// never 0, or 0 without a base station.
		/// </summary>
		public byte RequestLedCommand( byte SettingsSetLED, EslLedSettings ledInfo )
		{
			if( _BaseStation == null )
				return 0;

			EslNetworkController.LogMessage( this,
				$"RequestLedCommand({ledInfo.Mode}, {ledInfo.Color}. {ledInfo.DutyCycle}, {ledInfo.Period}, {ledInfo.FlashCount}, {ledInfo.Brightness})"
				);

			EslCmd cmd;

			cmd = new EslCmd( MAC, EslCmdId.LED_CONTROL_CMD );
			cmd.Data = new byte[ 11 ];

			this.LedId++;
			if( this.LedId == 0 )
			{
				this.LedId = 1;
			}
			int index = 0;
			BinArray.WriteByte( cmd.Data, LedId, ref index );
			BinArray.WriteByte( cmd.Data, SettingsSetLED, ref index );
			BinArray.WriteByte( cmd.Data, 0, ref index );
			VerifyLedModeAndBrightness( ref ledInfo );
			EslLedMode mode = ledInfo.Mode;
			EslLedColor color = ledInfo.Color;

			ushort colorAndMode;

			// Variants with IsNordic set put the colour five bits up and shift the mode down three
			// bits. Others put the colour eight bits up and shift the mode down four bits.
			if( Variant.IsNordic )
				colorAndMode = (ushort)( (ushort)color << 5 | (ushort)mode >> 3 );
			else
				colorAndMode = (ushort)( (ushort)color << 8 | (ushort)mode >> 4 );

			BinArray.WriteUInt16( cmd.Data, colorAndMode, ref index );

			BinArray.WriteByte( cmd.Data, ledInfo.DutyCycle, ref index );
			BinArray.WriteUInt16( cmd.Data, ledInfo.Period, ref index );
			BinArray.WriteUInt16( cmd.Data, ledInfo.FlashCount, ref index );
			BinArray.WriteByte( cmd.Data, ledInfo.Brightness, ref index );

			LedMode = ledInfo.Mode;
			LedColor = ledInfo.Color;

			AddToPendingPeripheralCmds( cmd );
			SendCommandToEbs( cmd );
			return LedId;
		}

		/// <summary>
		/// Adjusts LED settings in place before they are packed. A steady ON with a non-zero period
		/// becomes a single flash at 99% duty, with the period stretched so the lit time stays the
		/// same: period 1000 becomes round(1000 / 0.99) = 1010. Brightness 0 defaults to 50.
		/// Two-colour mixes and white are then scaled down ((50 + 1) / 2 = 25, (50 + 2) / 3 = 17),
		/// and the result is capped at 100.
		/// </summary>
		private void VerifyLedModeAndBrightness( ref EslLedSettings ledInfo )
		{
			if( ledInfo.Mode == EslLedMode.ON && ledInfo.Period != 0 )
			{
				ledInfo.Mode &= ~EslLedMode.BY_API;
				ledInfo.Mode |= EslLedMode.FLASH;
				ledInfo.DutyCycle = 99;
				ledInfo.Period = (ushort)Math.Round( ledInfo.Period / ( ledInfo.DutyCycle / 100.0 ) );
				ledInfo.FlashCount = 1;
			}

			// Computed before the default brightness is applied, so the Brightness == 0 test sees
			// the caller's value. Calibration applies when the mode is not NONE and either the
			// flash count is 0, or no brightness was given and period × duty × flash count is at
			// least 500000. For example, period 1010, duty 99 and one flash give 99990, which is
			// below the limit, so the uncalibrated 50 is used.
			var brightnessIsCalibrated =
				ledInfo.Mode != EslLedMode.NONE &&
				( ledInfo.FlashCount == 0 || ( ledInfo.Brightness == 0 && !( ledInfo.Period * ledInfo.DutyCycle * ledInfo.FlashCount < 500000 ) ) );

			if( ledInfo.Brightness == 0 )
				ledInfo.Brightness = 50;

			switch( ledInfo.Color )
			{
				case EslLedColor.RED:
				case EslLedColor.GREEN:
				case EslLedColor.BLUE:
					// Calibrated single colours pass an RGB sum of 255 to
					// CalculateTargetBrightness. At 99% duty that gives 100 × 2 / 99 ≈ 2.02,
					// truncated to 2.
					ledInfo.Brightness = (byte)( brightnessIsCalibrated ? CalculateTargetBrightness( 255, 0, 0, ledInfo.DutyCycle ) : ledInfo.Brightness );
					break;
				case EslLedColor.ORANGE:
				case EslLedColor.MAGENTA:
				case EslLedColor.CYAN:
					// Two-colour mixes pass a sum of 510, which counts as two units. At 99% duty
					// that gives 100 × 2 / (2 × 99) ≈ 1.01, truncated to 1.
					ledInfo.Brightness = (byte)( brightnessIsCalibrated ? CalculateTargetBrightness( 255, 255, 0, ledInfo.DutyCycle ) : ( ledInfo.Brightness + 1 ) / 2 );
					break;
				case EslLedColor.WHITE:
					// White passes a sum of 765, which counts as three units. At 99% duty that
					// gives 200 / 297 ≈ 0.67, which is raised to the minimum of 1.
					ledInfo.Brightness = (byte)( brightnessIsCalibrated ? CalculateTargetBrightness( 255, 255, 255, ledInfo.DutyCycle ) : ( ledInfo.Brightness + 2 ) / 3 );
					break;
			}

			// Colours not listed above keep the caller's brightness, which can exceed 100; it is
			// clamped here.
			if( ledInfo.Brightness > 100 )
				ledInfo.Brightness = 100;
		}

		/// <summary>
		/// Sends a one-byte RESET of the given type with the Reset flag; the RESET case of
		/// ProcessEslCommand handles the reply. DEACTIVATE is dropped for variants whose battery
		/// type is None. DEFAULT_IMAGE and FACTORY_DEFAULT clear ImageId at once, and it stays null
		/// until a later INFO, verify or reset reply sets it. The log line is written even when
		/// nothing is sent.
		/// </summary>
		public void RequestReset( EslResetType Type )
		{
			EslNetworkController.LogMessage( this, "RequestReset(" + Type + ")" );

			if( _BaseStation == null )
				return;
			if( Type == EslResetType.DEACTIVATE && Variant.BatteryType == BatteryTypes.None )
				return;

			EslCmd cmd;

			cmd = new EslCmd( MAC, EslCmdId.RESET );
			cmd.Data = new byte[ 1 ];
			cmd.Data[ 0 ] = (byte)Type;
			if( Type == EslResetType.DEFAULT_IMAGE || Type == EslResetType.FACTORY_DEFAULT )
			{
				ImageId = null;
			}
			SendCommandToEbs( cmd, EslCmdFlag.Reset );
		}

		/// <summary>
		/// Writes only the non-null settings, as tag-value pairs in a fixed order: tag 3 associate
		/// interval, 4 poll interval, 5 poll timeout (one byte), 8 info ratio, 11 or 15 scan
		/// channels, 10 temperature, 12 display options, 23 power saving. The buffer fits all of
		/// them (20 bytes, or 22 for the four-byte channel form), so unused trailing bytes stay
		/// zero. HasInfo is cleared until an INFO reply carrying DISPLAY_VARIANT sets it again.
		/// </summary>
		public void ApplySettings()
		{
			EslNetworkController.LogMessage( this, "ApplySettings()" );
			if( _BaseStation == null )
				return;

			EslCmd cmd = new EslCmd( MAC, EslCmdId.INFO );
			int index;

			// Channels CH27 or CH28 need the extended four-byte channel field (tag 15), which is
			// two bytes longer than the 16-bit form.
			if( Settings.ScanChannels != null && ( Settings.ScanChannels & ( EslScanChannelType.CH27 | EslScanChannelType.CH28 ) ) != (EslScanChannelType)0 )
				cmd.Data = new byte[ 22 ];
			else
				cmd.Data = new byte[ 20 ];

			index = 0;
			if( Settings.AssociateInterval != null )
			{
				BinArray.WriteByte( cmd.Data, 3, ref index );
				BinArray.WriteUInt16( cmd.Data, Settings.AssociateInterval.Value, ref index );
			}
			if( Settings.PollInterval != null )
			{
				BinArray.WriteByte( cmd.Data, 4, ref index );
				BinArray.WriteUInt16( cmd.Data, Settings.PollInterval.Value, ref index );
			}
			if( Settings.PollTimeout != null )
			{
				BinArray.WriteByte( cmd.Data, 5, ref index );
				BinArray.WriteByte( cmd.Data, (byte)Settings.PollTimeout.Value, ref index );
			}
			if( Settings.PollInfoRatio != null )
			{
				BinArray.WriteByte( cmd.Data, 8, ref index );
				BinArray.WriteUInt16( cmd.Data, Settings.PollInfoRatio.Value, ref index );
			}
			if( Settings.ScanChannels != null )
			{
				if( ( Settings.ScanChannels & ( EslScanChannelType.CH27 | EslScanChannelType.CH28 ) ) != 0 )
				{
					BinArray.WriteByte( cmd.Data, 15, ref index );
					BinArray.WriteUInt32( cmd.Data, (uint)Settings.ScanChannels.Value, ref index );
				}
				else
				{
					BinArray.WriteByte( cmd.Data, 11, ref index );
					// The 16-bit form stores the channel mask shifted down by 11 bits. This is the
					// inverse of the CHANNEL_LIST parsing in ProcessEslCommand, which shifts it
					// back up by 11.
					BinArray.WriteUInt16( cmd.Data, (ushort)( (int)Settings.ScanChannels.Value >>> 11 ), ref index );
				}
			}
			if( Settings.TemperatureSetting != null )
			{
				BinArray.WriteByte( cmd.Data, 10, ref index );
				BinArray.WriteByte( cmd.Data, Settings.TemperatureSetting.Value, ref index );
			}
			if( Settings.DisplayOptions != null )
			{
				BinArray.WriteByte( cmd.Data, 12, ref index );
				BinArray.WriteByte( cmd.Data, (byte)Settings.DisplayOptions.Value, ref index );
			}
			if( Settings.PowerSaving != null )
			{
				BinArray.WriteByte( cmd.Data, 23, ref index );
				BinArray.WriteByte( cmd.Data, (byte)Settings.PowerSaving.Value, ref index );
			}
			HasInfo = false;
			SendCommandToEbs( cmd, EslCmdFlag.RequestSetting );
		}

		/// <summary>
		/// Asks the base station for a transfer by sending the total packet count of all images
		/// (clear and data packets) followed by a zero word. Nothing is sent within two seconds of
		/// an input event, or when there are no packets.
		/// </summary>
		internal void RequestImageUpdate()
		{
			if( _BaseStation == null || PostponeImageDataQueue )
				return;
			EslCmd cmd;
			ulong packet_cnt;

			cmd = new EslCmd( MAC, EslCmdId.IMAGE_UPDATE_REQ );
			cmd.Data = new byte[ 8 ];

			if( ( packet_cnt = (ulong)Images.PacketCount ) != 0 )
			{
				int index = 0;
				BinArray.WriteUInt32( cmd.Data, (uint)packet_cnt, ref index );
				BinArray.WriteUInt32( cmd.Data, 0, ref index );
				SendCommandToEbs( cmd, EslCmdFlag.UpdateRequest );
			}
		}

		/// <summary>
		/// Sends the roaming white list of (channel, PanId) pairs for LanId. Returns true when the
		/// list was handled, either sent or found already current, so SetLanId can skip the plain
		/// LanId command. Returns false for a missing base station, LanId 0 or 0xFFFF, no
		/// white-list CRC reported yet, a version shorter than 8 characters, or firmware older than
		/// 0202 (IsNordic) or 0164 (others). Stations are collected only when roaming is enabled.
		/// </summary>
		public bool UpdateWhiteList( List<EslBaseStation> BaseStations, ushort LanId )
		{
			if( _BaseStation == null || LanId == 0xFFFF || LanId == 0 || WhiteListCrc == null )
				return false;
			if( string.IsNullOrEmpty( Version ) || Version.Length < 8 )
				return false;

			// The last four characters are compared as text, so a version ending "0199" is below
			// "0202" and is rejected for IsNordic variants.
			string fw_version = Version.Substring( Version.Length - 4 );
			if( ( Variant.IsNordic && fw_version.CompareTo( "0202" ) < 0 ) || ( !Variant.IsNordic && fw_version.CompareTo( "0164" ) < 0 ) )
				return false;

			int index = 0;
			// Keyed by channel << 16 | PanId, which removes duplicates and sorts the pairs, so the
			// payload and its CRC do not depend on the order of BaseStations. Channel 11 and PanId
			// 0x1234 give key 0x000B1234.
			SortedList<uint, EslBaseStation> unique_bs_list = new SortedList<uint, EslBaseStation>();

			if( Config.RoamingEnabled && BaseStations != null )
			{
				foreach( EslBaseStation bs in BaseStations )
				{
					// An exact type check: only EbsBaseStation instances contribute entries, not
					// subclasses of it.
					if( bs.GetType() == typeof( EbsBaseStation ) )
					{
						EbsBaseStation ebs = (EbsBaseStation)bs;
						if( ebs.LanId == LanId && ebs.PanId != null && ebs.Channel != null )
						{
							if( !unique_bs_list.ContainsKey( (uint)( ( ebs.Channel.Value << 16 ) | ebs.PanId.Value ) ) )
								unique_bs_list.Add( (uint)( ( ebs.Channel.Value << 16 ) | ebs.PanId.Value ), bs );
						}
					}
				}
			}

			EslCmd cmd = new EslCmd( MAC, EslCmdId.ASSOCIATE );
			// Payload: sub-command 3, LanId, then three bytes per station (channel, then PanId).
			cmd.Data = new byte[ 3 + unique_bs_list.Count * 3 ];

			BinArray.WriteByte( cmd.Data, 3, ref index );
			BinArray.WriteUInt16( cmd.Data, LanId, ref index );

			// white list of channel / PanId
			if( unique_bs_list.Count != 0 )
			{
				foreach( EslBaseStation bs in unique_bs_list.Values )
				{
					BinArray.WriteByte( cmd.Data, (byte)bs.Channel, ref index );
					BinArray.WriteUInt16( cmd.Data, (ushort)bs.PanId, ref index );
				}
				// The CRC from CrcTool in its Ccitt mode and the station count are compared with
				// the values the label reported through WHITE_LIST_CNT and WHITE_LIST_CRC_H/L. A
				// match means the label already holds this list, and nothing is sent.
				CrcTool crcTool = new CrcTool( CrcTool.CrcCodeTypes.Ccitt );
				ushort crc = crcTool.CalcCRCITT( cmd.Data, 3, 0, 0 );
				if( (int?)WhiteListCrc == (int)crc && (int?)WhiteListCount == (byte)unique_bs_list.Count )
					return true;
				// The new values are stored before sending, so a repeated call with the same
				// stations returns early.
				WhiteListCount = (byte)unique_bs_list.Count;
				WhiteListCrc = crc;
			}
			else if( (int?)WhiteListCount == (int)0 || WhiteListCrc == (ushort)0 )
			{
				// There are no stations and the label already reports an empty list (count 0 or
				// CRC 0), so there is nothing to send.
				return true;
			}
			else
			{
				// The label still reports a list, so the count and CRC are reset and the 3-byte
				// header with no pairs is sent.
				WhiteListCount = (byte)0;
				WhiteListCrc = (ushort)0;
			}

			EslNetworkController.LogMessage( this, "UpdateWhiteList(" + string.Format( "0x{0:X04}", LanId ) + "," + WhiteListCount + "," + string.Format( "0x{0:X04}", WhiteListCrc ) + ")" );

			SendCommandToEbs( cmd, EslCmdFlag.UpdateLanId );
			return true;
		}

		/// <summary>
		/// Uses the attached base station's LanId. Does nothing when there is no station or the
		/// station has no LanId.
		/// </summary>
		public void SetLanId()
		{
			if( _BaseStation?.LanId == null )
				return;
			SetLanId( (ushort)_BaseStation?.LanId );
		}

		/// <summary>
		/// Sends LanId 0. UpdateWhiteList returns false for LanId 0, so clearing never goes through
		/// the white list and always uses the plain ASSOCIATE command.
		/// </summary>
		public void ClearLanId()
		{
			SetLanId( 0 );
		}

		/// <summary>
		/// Rejects 0xFFFF. With roaming enabled and a non-zero white-listed LanId already on the
		/// label, the white-list command is tried first and replaces this one when it returns true.
		/// Otherwise sends ASSOCIATE sub-command 2 with the LanId in a 4-byte buffer whose last
		/// byte stays zero.
		/// </summary>
		private void SetLanId( ushort LanId )
		{
			if( _BaseStation == null )
				return;
			if( LanId == 0xFFFF )
				return;

			if( Config.RoamingEnabled && ( WhiteListedLanId ?? 0 ) != 0 )
			{
				if( UpdateWhiteList( EslNetworkController.BaseStations, LanId ) )
					return;
			}

			EslNetworkController.LogMessage( this, "SetLanId(" + string.Format( "0x{0:X04}", LanId ) + ")" );

			int index = 0;
			EslCmd cmd;

			cmd = new EslCmd( MAC, EslCmdId.ASSOCIATE );
			cmd.Data = new byte[ 4 ];
			BinArray.WriteByte( cmd.Data, 2, ref index );
			BinArray.WriteUInt16( cmd.Data, LanId, ref index );
			SendCommandToEbs( cmd, EslCmdFlag.UpdateLanId );
		}

		/// <summary>
		/// Prepares and starts the transfer of all pending images, and throws when no base station
		/// is attached. Synchronised is reset, and SynchronizedImageUpdate is set when either this
		/// label's or the controller's sync time lies in the future; OnSyncResponseEvent checks it
		/// later. Returns false when nothing is pending or an input event arrived in the last two
		/// seconds. In the second case the images stay released, and OnPollEvent requests the
		/// transfer on a later poll.
		/// </summary>
		public bool StartImageUpdate()
		{
			if( _BaseStation == null )
			{
				throw new Exception( "StartImageUpdate() error: not connected" );
			}
			Synchronised = false;
			if( SynchronisedImageUpdateTime > DateTime.Now || EslNetworkController.SynchronisedImageUpdateTime > DateTime.Now )
			{
				SynchronizedImageUpdate = true;
			}
			else
			{
				SynchronizedImageUpdate = false;
			}
			EslNetworkController.LogMessage( this, "StartImageUpdate(" + Images.PendingImgId + ")" );

			// Packets are generated for every pending image before any image is released, so an
			// exception from GenerateImageData leaves this method with nothing released.
			if( !GenerateAllImageData() )
				return false;

			foreach( EslImage image in Images.List )
			{
				if( image.IsPending )
				{
					image.IsReleased = true;
				}
			}
			PollsReceived = 0;
			if( PostponeImageDataQueue )
				return false;
			return _BaseStation.ImageUpdateRequest( this );
		}

		/// <summary>
		/// Renders the image, splits it into colour planes using the variant's palette, and files
		/// one EslImage per plane. Plane 0 keeps the id; higher planes get bit 0x80 and
		/// RED_YELLOW_FLAG. An existing image on the same page and layer is replaced. Returns 1 on
		/// success, -1 for a missing base station or id 0, and -2 when rendering or splitting
		/// throws; once the lock is taken, the source image is always unloaded.
		/// </summary>
		public int AddImage( EslImage image )
		{
			if( _BaseStation == null || image.Id == 0 )
			{
				EslNetworkController.LogException( this, "AddImage() Error: Id = 0" );
				return -1;
			}
			int index;
			// Ids are matched on their low seven bits, so the black (id) and colour (id | 0x80)
			// layers of a page count as the same image here. A queued match only logs a warning,
			// and the image is still replaced.
			if( ( index = Images.List.FindIndex( img => img.Page == image.Page && ( img.Id & 0x7F ) == ( image.Id & 0x7F ) ) ) >= 0 )
			{
				if( Images.List[ index ].IsQueued )
				{
					EslNetworkController.LogMessage( this, $"Warning: {image.Id} already queued" );
				}
			}
			lock( Images )
			{
				try
				{
					image.RenderImage();

					var colorPlanes = MonoQuantizer.BitmapToMonoChrome( image.Bitmap, Variant.ColorInfo.Palette );

					// When a two-plane palette yields a second plane whose bytes are all 255 and
					// the firmware supports the optimisation, the colour layer is dropped. The
					// black layer is then tagged with FORMAT_MASK instead of an empty plane being
					// sent.
					bool shouldOptimizeWhiteImage = colorPlanes.Count == 2 && SupportsEmptyColorPlaneOptimization() && IsEmptyColorPlane( colorPlanes[ 1 ] );

					// Walks from the last plane down to plane 0, so a page's colour layer is filed
					// before its black layer.
					for( int c = colorPlanes.Count - 1; c >= 0; c-- )
					{
						var colorPlane = colorPlanes[ c ];
						if( colorPlane != null )
						{
							if( shouldOptimizeWhiteImage && c != 0 )
							{
								colorPlane.Dispose();
								continue;
							}

							EslImage sImage = image.Clone();
							sImage.Status = UpdateFlags.Pending;
							if( image.Status.HasFlag( UpdateFlags.NoRefresh ) )
								sImage.Status |= UpdateFlags.NoRefresh;
							sImage.Compact = Variant.CompactImage;
							sImage.Bitmap = colorPlane;
							sImage.NrOfImages = image.NrOfImages;

							if( c != 0 )
							{
								sImage.Id = image.Id | 0x80;
								sImage.Format = image.Format | EslImageFormat.RED_YELLOW_FLAG;
							}
							else if( shouldOptimizeWhiteImage )
							{
								sImage.Format = image.Format | EslImageFormat.FORMAT_MASK;
							}

							int layer;
							// Layers are matched by page and the 0x80 bit only, so the new image
							// replaces whatever image held that layer, whatever its id.
							if( ( layer = Images.List.FindIndex( img => img.Page == sImage.Page && ( img.Id & 0x80 ) == ( sImage.Id & 0x80 ) ) ) >= 0 )
							{
								Images.Replace( layer, sImage );
							}
							else
							{
								Images.Add( sImage );
							}
						}
					}
					// Removes any colour layer left on this page by an earlier image, because this
					// update sends none.
					if( shouldOptimizeWhiteImage )
						Images.RemoveLayer( image.Page, true );
				}
				catch( Exception e )
				{
					EslNetworkController.LogException( this, "AddImage() Error: Split image failed" + e.Message );
					return -2;
				}
				finally
				{
					image.UnloadImage();
				}
			}
			return 1;
		}

		/// <summary>
		/// True only for IsNordic variants whose version ends in four digits of at least 213. A
		/// version ending "0213" qualifies; "0212" or a non-numeric tail does not.
		/// </summary>
		private bool SupportsEmptyColorPlaneOptimization()
		{
			if( !Variant.IsNordic || string.IsNullOrEmpty( Version ) || Version.Length < 4 )
				return false;

			string subVersion = Version.Substring( Version.Length - 4 );
			return int.TryParse( subVersion, out int version ) && version >= 213;
		}

		/// <summary>
		/// A null plane does not count as empty.
		/// </summary>
		private static bool IsEmptyColorPlane( SKBitmap colorPlane )
		{
			return colorPlane != null && colorPlane.Bytes.All( value => value == 255 );
		}
		#endregion

		#region [ Add/Remove Images ]
		public void RemoveImages()
		{
			lock( Images )
			{
				Images.Clear();
			}
		}

		public void RemoveImage( byte ImageId )
		{
			EslNetworkController.LogMessage( this, "RemoveImage(" + ImageId + ")" );
			Images.Remove( ImageId );
		}

		/// <summary>
		/// Counts distinct pages, so a page with both a black and a colour layer counts once.
		/// </summary>
		public int NrOfImages
		{
			get
			{
				return Images.List.Select( img => img.Page ).Distinct().Count();
			}
		}
		#endregion
		#region [ Internal Methods ]
		/// <summary>
		/// Generates packets for every pending image and returns whether any image was pending.
		/// Exceptions from GenerateImageData propagate to the caller.
		/// </summary>
		internal bool GenerateAllImageData()
		{
			bool r = false;
			List<EslImage> list = Images.List;
			foreach( EslImage image in list )
			{
				if( image.IsPending )
				{
					r = true;
					GenerateImageData( image );
				}
			}
			return r;
		}

		/// <summary>
		/// Sends at most one image per call: the pending, released image on the highest page, with
		/// the colour layer (id bit 0x80) before the black layer of the same page. Nothing is sent
		/// within two seconds of an input event, or while that image is already queued. The verify
		/// handlers call this again after each image completes, which works through the rest.
		/// </summary>
		internal void SendAllImageData()
		{
			if( PostponeImageDataQueue )
				return;

			EslImage eslImage = Images.List.Where( x => x.IsPending && x.IsReleased ).OrderByDescending( x => x.Page ).ThenByDescending( x => ( x.Id & 128 ) != 0 ).FirstOrDefault();

			if( eslImage != null && !eslImage.IsQueued )
			{
				SendImageData( eslImage );
			}
			PollsReceived = 0;
		}

		/// <summary>
		/// Queues the image's clear packets, then its data packets in index order 0..Count-1, then
		/// the verify request. When no input event arrived in the last 10 seconds, or none ever
		/// arrived (LastInputAge is then TimeSpan.MaxValue), packet 0 is queued twice. The verify
		/// request and the PollsReceived reset happen only if at least one packet was queued.
		/// </summary>
		internal void SendImageData( EslImage eslImage )
		{
			if( eslImage == null )
			{
				EslNetworkController.LogMessage( this, "SendImageData() not found" );
				return;
			}
			EslNetworkController.LogMessage( this, "SendImageData(" + ( eslImage.Id & 127 ) + ( ( eslImage.Id & 128 ) != 0 ? "R" : "" ) + ")" );
			int cnt = 0;

			if( eslImage.ClearPacketList != null )
			{
				foreach( Cmd cmd in eslImage.ClearPacketList )
				{
					_BaseStation.EnqueueCmd( (EslCmd)cmd );
					cnt++;
				}
			}

			if( eslImage.ImagePacketList != null )
			{
				for( ulong p = 0; p < (ulong)eslImage.ImagePacketList.Count; p++ )
				{
					Cmd cmd;
					if( eslImage.ImagePacketList.TryGetValue( p, out cmd ) )
					{
						_BaseStation.EnqueueCmd( (EslCmd)cmd );
						if( p == 0 && LastInputAge.TotalSeconds > 10 )
							_BaseStation.EnqueueCmd( (EslCmd)cmd );
						cnt++;
					}
				}
			}

			if( cnt != 0 )
			{
				RequestImageVerifyAction( eslImage );
				PollsReceived = 0;
			}
		}

		/// <summary>
		/// Resends the packets whose indices are listed. If the image, its packets or the list is
		/// missing, the whole active (first queued) image is resent instead. The loop stops at the
		/// first index that is not below the packet count, so any indices after it are skipped.
		/// Returns true when anything was queued, and a new verify request follows.
		/// </summary>
		internal bool ResendImageData( byte ImageId, List<ushort> packet_list )
		{
			StringBuilder sb = new StringBuilder( "ResendImageData(" + ( ImageId & 127 ) + ( ( ImageId & 128 ) != 0 ? "R" : "" ) + "), missing frames, " );
			EslImage eslImage;

			if( packet_list != null )
			{
				foreach( ushort packet in packet_list )
				{
					sb.AppendFormat( $"{packet:d} " );
				}
			}
			EslNetworkController.LogMessage( this, sb.ToString() );

			eslImage = Images.Find( ImageId );

			if( eslImage == null || eslImage.ImagePacketList == null || packet_list == null )
			{
				eslImage = Images.ActiveImage;
				if( eslImage != null && eslImage.ImagePacketList != null )
				{
					SendImageData( eslImage );
					return true;
				}
				return false;
			}

			bool r = false;
			foreach( ushort packet in packet_list )
			{
				try
				{
					if( packet >= eslImage.ImagePacketList.Count )
					{
						break;
					}
					Cmd cmd = eslImage.ImagePacketList[ (ulong)packet ];
					_BaseStation.EnqueueCmd( (EslCmd)cmd );
					r = true;
				}
				catch( Exception e )
				{
					EslNetworkController.LogException( this, e.Message + " " + ImageId + "!" );
				}
			}
			if( !r )
				return false;

			RequestImageVerifyAction( eslImage );
			return true;
		}

		/// <summary>
		/// Bit masks from most to least significant bit; in the bitmask overload below, bit[j]
		/// tests packet i * 8 + j.
		/// </summary>
		readonly byte[] bit = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

		/// <summary>
		/// Takes a bitmask of received packets, where a clear bit marks a missing packet to resend.
		/// If byte 1 is 0xFD, only bit 0x02 (j = 6) is clear, so packet 1 * 8 + 6 = 14 is resent.
		/// The break at the packet count only ends the current byte, and later bytes are still
		/// scanned. The fallback and return value follow the list overload.
		/// </summary>
		internal bool ResendImageData( byte ImageId, byte[] packet_list )
		{
			StringBuilder sb = new StringBuilder( "ResendImageData(" + ( ImageId & 127 ) + ( ( ImageId & 128 ) != 0 ? "R" : "" ) + "), missing frames, " );
			EslImage eslImage;

			if( packet_list != null )
			{
				foreach( byte packet in packet_list )
				{
					sb.AppendFormat( $"{packet:X2} " );
				}
			}
			EslNetworkController.LogMessage( this, sb.ToString() );

			eslImage = Images.Find( ImageId );

			if( eslImage == null || eslImage.ImagePacketList == null || packet_list == null )
			{
				eslImage = Images.ActiveImage;
				if( eslImage != null && eslImage.ImagePacketList != null )
				{
					SendImageData( eslImage );
					return true;
				}
				return false;
			}

			bool r = false;
			for( int i = 0; i < packet_list.Length; i++ )
			{
				for( int j = 0; j < 8; j++ )
				{
					if( ( packet_list[ i ] & bit[ j ] ) == 0 )
					{
						try
						{
							int index = i * 8 + j;
							if( index >= eslImage.ImagePacketList.Count )
							{
								break;
							}
							Cmd cmd = eslImage.ImagePacketList[ (ulong)index ];
							_BaseStation.EnqueueCmd( (EslCmd)cmd );
							r = true;
						}
						catch( Exception e )
						{
							EslNetworkController.LogException( this, e.Message + " " + ImageId + "!" );
						}
					}
				}
			}
			if( !r )
				return false;

			RequestImageVerifyAction( eslImage );
			return true;
		}

		/// <summary>
		/// Renders the image, fits it to the display, turns it to the panel's native orientation,
		/// reduces it to 1 bit per pixel, optionally compresses it, and builds its packets. Throws
		/// for an unsupported format, or for a size that does not match the display even after an
		/// optional quarter turn. The image is unloaded on every exit path.
		/// </summary>
		internal void GenerateImageData( EslImage img )
		{
			SKBitmap newSkBitmap = null;
			try
			{
				img.RenderImage();

				var img_bmp = img.Bitmap;

				if( img == null || img_bmp == null )
					throw new Exception( "GenerateImageData: img can not be null" );

				CmdStart = DateTime.UtcNow;

				EslImageFormat format = img.Format & EslImageFormat.FORMAT_MASK;
				if( format != EslImageFormat.PICTURE_DIB && format != EslImageFormat.FORMAT_MASK )
				{
					throw new Exception( "GenerateImageData: File format not supported (" + img.Format + ")" );
				}

				// An image larger than the display that fits with its sides swapped is turned a
				// quarter (270 degrees for EPD_1330, 90 otherwise) into a bitmap with width and
				// height exchanged. For example, a 128 × 296 image on a 296 × 128 display is
				// turned.
				if( img_bmp.Width > Variant.Width || img_bmp.Height > Variant.Height )
				{
					if( img_bmp.Height <= Variant.Width && img_bmp.Width <= Variant.Height )
					{
						SKImageInfo imageInfo = new SKImageInfo
						{
							Width = img_bmp.Height,
							Height = img_bmp.Width,
							ColorType = img_bmp.ColorType,
							AlphaType = img_bmp.AlphaType
						};
						newSkBitmap = new SKBitmap( imageInfo );
						using( var canvas = new SKCanvas( newSkBitmap ) )
						{
							// Translating by the new width before rotating keeps the rotated
							// drawing inside the canvas.
							canvas.Translate( newSkBitmap.Width, 0 );
							if( Variant.DisplayType == DisplayVariant.EPD_1330 )
								canvas.RotateDegrees( 270 );
							else
								canvas.RotateDegrees( 90 );
							canvas.DrawBitmap( img_bmp, 0, 0 );
						}
						img_bmp = newSkBitmap;
					}
				}

				// From here on, the bitmap must match the display size exactly in both directions.
				if( img_bmp.Width < Variant.Width || img_bmp.Height < Variant.Height )
				{
					throw new Exception( "Image too small. Please review the template and/or image file" );
				}
				if( img_bmp.Width > Variant.Width || img_bmp.Height > Variant.Height )
				{
					throw new Exception( "Image too large. Please review the template and/or image file" );
				}

				// rotate image to native display rotation
				var displayType = Variant.DisplayType;
				// EslVariant.EE202R is drawn rotated 270 degrees at offset (8, 4) onto a 104 × 212
				// canvas that is first cleared to white, so any area the drawing does not cover
				// stays white.
				if( Variant == EslVariant.EE202R )
				{
					var imageInfo = new SKImageInfo
					{
						Width = 104,
						Height = 212,
						ColorType = img_bmp.ColorType,
						AlphaType = img_bmp.AlphaType
					};
					newSkBitmap = new SKBitmap( imageInfo );
					using( var canvas = new SKCanvas( newSkBitmap ) )
					{
						canvas.Clear( SKColors.White );
						canvas.Translate( 0, newSkBitmap.Height );
						canvas.RotateDegrees( 270 );
						canvas.DrawBitmap( img_bmp, new PointF( 8, 4 ) );
					}
					img_bmp = newSkBitmap;
				}
				else if( ( ( ( displayType == DisplayVariant.EPD_154 && Variant.Range != RangeVariant.ME_RANGE ) ) ||
					( Variant == EslVariant.EE202R ) ||
					 ( displayType == DisplayVariant.EPD_213 )
					  || ( displayType == DisplayVariant.EPD_214 ) || ( displayType == DisplayVariant.EPD_266 ) ) ||
					   ( displayType == DisplayVariant.EPD_290 ) )
				{
					// For these display types the bitmap is turned 270 degrees into one with width
					// and height exchanged. The 1-bit conversion, compression and packet header
					// below all use the swapped dimensions.
					var imageInfo = new SKImageInfo
					{
						Width = img_bmp.Height,
						Height = img_bmp.Width,
						ColorType = img_bmp.ColorType,
						AlphaType = img_bmp.AlphaType
					};
					newSkBitmap = new SKBitmap( imageInfo );
					SKPaint paint = new SKPaint { IsAntialias = false };
					using( var canvas = new SKCanvas( newSkBitmap ) )
					{
						// Translating by the new height and then rotating 270 degrees maps the
						// source into the rotated canvas.
						canvas.Translate( 0, newSkBitmap.Height );
						canvas.RotateDegrees( 270 );
						canvas.DrawBitmap( img_bmp, 0, 0 );
					}
					img_bmp = newSkBitmap;
				}

				var img_1Bpp = MonoQuantizer.BitmapTo1Bpp( img_bmp );

				byte[] data;
				if( ( img.Format & EslImageFormat.COMPRESSION_FLAG ) != 0 )
				{
					byte[] cdata = MonoQuantizer.Compress( img_1Bpp.Bytes, img_bmp.Width, img_bmp.Height, img.Compact );
					// Compressed data is kept only if it is smaller than a limit: 2048 bytes when
					// the page size is 1024, otherwise the raw 1-bit size of width × height / 8
					// (4736 bytes for 296 × 128).
					int maxSize = Variant.PageSize == 1024 ? 2048 : img_bmp.Width * img_bmp.Height / 8;
					if( cdata.Length < maxSize )
					{
						data = cdata;
						img_1Bpp.Dispose();
					}
					else
					{
						data = img_1Bpp.Bytes;
						// Clearing the flag matters because packet 0 carries img.Format, which
						// tells the label that the data is uncompressed.
						img.Format &= ~EslImageFormat.COMPRESSION_FLAG;
					}
				}
				else
				{
					data = img_1Bpp.Bytes;
				}

				// The width and height passed are those of the final, possibly rotated bitmap, and
				// they go into the header of packet 0.
				GenerateImageDataPackets( ref img, data, img_bmp.Width, img_bmp.Height );
			}
			finally
			{
				newSkBitmap?.Dispose();
				img.UnloadImage();
			}
		}

		/// <summary>
		/// Splits data into numbered packets. Packet 0 carries a 12-byte header: id, packet number,
		/// X, Y, width, height, and one byte with the format ORed with the page shifted up four
		/// bits. Later packets carry only the id and packet number (3 bytes). Each packet holds at
		/// most EslCmd.MAX_IMAGE_DATA_SIZE bytes including its header. Keys run 0..n-1 with no
		/// gaps, which the send and resend loops depend on; empty data produces no packets.
		/// </summary>
		private void GenerateImageDataPackets( ref EslImage img, byte[] data, int width, int height )
		{
			int data_index = 0;
			ushort packet_count = 0;

			if( img.ImagePacketList == null )
			{
				img.ImagePacketList = new Dictionary<ulong, Cmd>();
			}
			if( img.ClearPacketList == null )
			{
				img.ClearPacketList = new List<Cmd>();
			}

			// Both lists are cleared first, so regenerating an image never mixes old and new
			// packets.
			img.ClearPacketList.Clear();
			img.ImagePacketList.Clear();
			while( data_index < data.Length )
			{
				int cmd_info_size = ( packet_count == 0 ) ? 12 : 3;
				int cmd_data_len = Math.Min( data.Length - data_index, EslCmd.MAX_IMAGE_DATA_SIZE - cmd_info_size );
				// Packet 0 of any page other than 0 goes out as IMAGE_DATA_PAGED; all other
				// packets use IMAGE_DATA.
				EslCmd cmd = new EslCmd( MAC, img.Page != 0 && packet_count == 0 ? EslCmdId.IMAGE_DATA_PAGED : EslCmdId.IMAGE_DATA, new byte[ cmd_data_len + cmd_info_size ] );
				int index = 0;

				BinArray.WriteByte( cmd.Data, (byte)img.Id, ref index );
				BinArray.WriteUInt16( cmd.Data, packet_count, ref index );
				if( packet_count == 0 )
				{
					BinArray.WriteUInt16( cmd.Data, (ushort)img.X, ref index );
					BinArray.WriteUInt16( cmd.Data, (ushort)img.Y, ref index );
					BinArray.WriteUInt16( cmd.Data, (ushort)width, ref index );
					BinArray.WriteUInt16( cmd.Data, (ushort)height, ref index );
					// Page 2 with a format value of 0x01 gives 0x21.
					BinArray.WriteByte( cmd.Data, (byte)( (int)img.Format | ( img.Page << 4 ) ), ref index );
				}
				while( index < cmd.Data.Length && data_index < data.Length )
				{
					cmd.Data[ index++ ] = data[ data_index++ ];
				}
				img.ImagePacketList.Add( packet_count, cmd );
				// next packet
				packet_count++;
			}
		}

		#endregion
		#region [ Network Controller Synchronize access ]
		/// <summary>
		/// ASSOCIATE sub-command 0 gives the label a channel, PanId and LanId to join. It is sent
		/// with the Disassociate flag, which the ASSOCIATE reply clears for results 2 and 3.
		/// </summary>
		public void Associate( byte Channel, ushort PanId, ushort LanId )
		{
			EslNetworkController.LogMessage( this, $"Associate( {Channel}, {PanId:X04})" );
			if( _BaseStation == null )
				return;
			EslCmd cmd;
			int index;

			cmd = new EslCmd( MAC, EslCmdId.ASSOCIATE );
			cmd.Data = new byte[ 6 ];
			index = 0;
			BinArray.WriteByte( cmd.Data, 0, ref index );
			BinArray.WriteByte( cmd.Data, Channel, ref index );
			BinArray.WriteUInt16( cmd.Data, PanId, ref index );
			BinArray.WriteUInt16( cmd.Data, LanId, ref index );
			SendCommandToEbs( cmd, EslCmdFlag.Disassociate );
		}

		public void Disassociate()
		{
			Disassociate( 0 );
		}

		/// <summary>
		/// ASSOCIATE sub-command 1, optionally followed by a scan count; a count of 0 omits it and
		/// sends a single byte.
		/// </summary>
		public void Disassociate( byte NrOfScans )
		{
			EslNetworkController.LogMessage( this, "Disassociate(" + NrOfScans + ")" );

			if( _BaseStation == null )
				return;

			var cmd = new EslCmd( MAC, EslCmdId.ASSOCIATE );
			int index = 0;

			if( NrOfScans > 0 )
			{
				cmd.Data = new byte[ 2 ];
				BinArray.WriteByte( cmd.Data, 1, ref index );
				BinArray.WriteByte( cmd.Data, NrOfScans, ref index );
			}
			else
			{
				cmd.Data = new byte[ 1 ];
				BinArray.WriteByte( cmd.Data, 1, ref index );
			}
			SendCommandToEbs( cmd, EslCmdFlag.Disassociate );
		}

		public void RequestRfTest( ushort time, byte channel, RfTestMode mode )
		{
			RequestRfTest( time, channel, mode, 0, 0 );
		}

		/// <summary>
		/// Sends channel, time and mode. The on and off times are appended only for NO_MODULATION
		/// or PER modes, and only when both are non-zero; otherwise the 4-byte form is used. The
		/// RF_TEST reply clears RfTransmitTest and is passed on as a copy.
		/// </summary>
		public void RequestRfTest( ushort time, byte channel, RfTestMode mode, byte on_time, byte off_time )
		{
			EslNetworkController.LogMessage( this, "RequestRfTest()" );
			if( _BaseStation == null )
				return;
			var cmd = new EslCmd( MAC, EslCmdId.RF_TEST );
			int index = 0;

			if( mode != RfTestMode.NO_MODULATION && mode != RfTestMode.PER || on_time == 0 || off_time == 0 )
			{
				cmd.Data = new byte[ 4 ];
				BinArray.WriteByte( cmd.Data, channel, ref index );
				BinArray.WriteUInt16( cmd.Data, time, ref index );
				BinArray.WriteByte( cmd.Data, (byte)mode, ref index );
			}
			else
			{
				cmd.Data = new byte[ 6 ];
				BinArray.WriteByte( cmd.Data, channel, ref index );
				BinArray.WriteUInt16( cmd.Data, time, ref index );
				BinArray.WriteByte( cmd.Data, (byte)mode, ref index );
				BinArray.WriteByte( cmd.Data, on_time, ref index );
				BinArray.WriteByte( cmd.Data, off_time, ref index );
			}
			SendCommandToEbs( cmd, EslCmdFlag.RfTransmitTest );
		}

		/// <summary>
		/// Page-first overload for internal callers; both refresh overloads send image id 0.
		/// </summary>
		internal void RequestImageRefresh( byte page, bool forced )
		{
			RequestImageRefresh( forced, 0, page );
		}

		public void RequestImageRefresh( byte page = 0 )
		{
			RequestImageRefresh( false, 0, page );
		}

		/// <summary>
		/// Queues SYNC_REQUEST_CMD straight to the base station, bypassing SendCommandToEbs, so it
		/// sets no wait flag and does not restart CmdStart. SyncTime is in units of 100 ms, as the
		/// callers compute it.
		/// </summary>
		public void RequestSynchronizedImageUpdate( byte ImageId, byte SeqNr, ushort SyncTime )
		{
			if( _BaseStation == null )
				return;
			var cmd = new EslCmd( MAC, EslCmdId.SYNC_REQUEST_CMD );
			int index = 0;
			cmd.Data = new byte[ 4 ];
			BinArray.WriteByte( cmd.Data, ImageId, ref index );
			BinArray.WriteByte( cmd.Data, SeqNr, ref index );
			BinArray.WriteUInt16( cmd.Data, SyncTime, ref index );
			_BaseStation.EnqueueCmd( cmd );
		}

		/// <summary>
		/// False when the base station has no firmware or no version loaded. Otherwise compares the
		/// label's variant with the firmware's variant, taking bootloader mode into account.
		/// </summary>
		public bool FirmwareUpdateVariantCheck()
		{
			if( _BaseStation?.HasFirmwareLoaded != true || _BaseStation?.FirmwareVersionLoaded == null )
				return false;
			EslVariant firmwareVariant = _BaseStation.FirmwareVariantLoaded;
			return Variant.Equals( firmwareVariant, true, this.IsBootLoader );
		}

		/// <summary>
		/// Checks that the loaded firmware fits this label and marks it for update. Returns -1 when
		/// no firmware is loaded, -2 for a variant mismatch, -3 when the base station fails
		/// EbsVersionCheck, and -4 when the firmware version is outside this hardware's range.
		/// Returns 1 when the request was sent now, and 0 when it was only marked and OnPollEvent
		/// will send it on a later poll.
		/// </summary>
		public int FirmwareUpdate()
		{
			if( _BaseStation?.HasFirmwareLoaded != true )
				return -1;

			if( !FirmwareUpdateVariantCheck() )
			{
				return -2;
			}

			if( !_HasExt32kHz )
			{
				// Characters from index 4 on are compared as text. Labels without the external
				// crystal need at least "0080", while EslVariant.EE290R with the crystal must stay
				// below it.
				if( _BaseStation.FirmwareVersionLoaded.Substring( 4 ).CompareTo( "0080" ) < 0 )
					return -4;

				if( !_BaseStation.EbsVersionCheck( "0027", "0059" ) )
					return -3;
			}
			else
			{
				if( Variant == EslVariant.EE290R && _BaseStation.FirmwareVersionLoaded.Substring( 4 ).CompareTo( "0080" ) >= 0 )
					return -4;
			}

			// EslVariant.EE153R additionally needs at least "0166" in the same part of the
			// firmware version.
			if( Variant == EslVariant.EE153R && _BaseStation.FirmwareVersionLoaded.Substring( 4 ).CompareTo( "0166" ) < 0 )
			{
				return -4;
			}

			// A firmware request still outstanding while no image transfer is running is purged
			// before the new one is marked.
			if( IsFirmwareBusy && !IsBusy )
			{
				Purge();
			}

			IsFirmwareDirty = true;

			// "Recently" means a poll within twice the active poll interval; with a 30 s interval,
			// a poll in the last 60 s. An ActivePollInterval of 0 skips the immediate send.
			if( ActivePollInterval != 0 && BaseStation != null && ( DateTime.UtcNow - LastPoll ) < TimeSpan.FromSeconds( ActivePollInterval * 2 ) )
			{
				// Esl is recently spotted, send firmware now
				if( BaseStation.GetType() == typeof( EbsBaseStation ) )
				{
					if( ( (EbsBaseStation)BaseStation ).FirmwareUpdateRequest( this ) )
						return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Sends IMAGE_REFRESH with an image id and a page. With forced set, the ImageForceRefresh
		/// flag makes the reply raise OnImageUpdateEvent even when the id is not in the image list.
		/// </summary>
		internal void RequestImageRefresh( bool forced, byte ImageId, byte page = 0 )
		{
			EslNetworkController.LogMessage( this, "RequestImageRefresh(" + page + ")" );

			if( _BaseStation == null )
				return;
			EslCmd cmd;
			int index;

			cmd = new EslCmd( MAC, EslCmdId.IMAGE_REFRESH );
			cmd.Data = new byte[ 2 ];
			index = 0;
			BinArray.WriteByte( cmd.Data, ImageId, ref index );
			BinArray.WriteByte( cmd.Data, page, ref index );
			SendCommandToEbs( cmd, forced ? EslCmdFlag.ImageForceRefresh : EslCmdFlag.None );
		}

		/// <summary>
		/// Runs only when firmware is marked dirty and no firmware request or transfer is active.
		/// Labels with the external crystal use FIRMWARE_UPDATE_REQ and others
		/// FIRMWARE_UPDATE_REQ_OLD; both replies are handled the same way. PollsReceived restarts,
		/// so the IsNordic retry in OnPollEvent counts polls from this request.
		/// </summary>
		public bool RequestFirmwareUpdate()
		{
			if( !IsFirmwareDirty || IsFirmwareBusy )
				return false;

			EslNetworkController.LogMessage( this, "RequestFirmwareUpdate()" );

			if( _BaseStation == null )
				return false;

			EslCmd cmd;

			cmd = new EslCmd( MAC, _HasExt32kHz ? EslCmdId.FIRMWARE_UPDATE_REQ : EslCmdId.FIRMWARE_UPDATE_REQ_OLD );
			cmd.Data = new byte[ 0 ];
			PollsReceived = 0;
			SendCommandToEbs( cmd, EslCmdFlag.FirmwareUpdateRequest );
			return true;
		}

		/// <summary>
		/// For the last released image on its page, queues the NFC settings and NFC write first,
		/// then VERIFY_N_REFRESH when the image asks for a refresh. Earlier layers get a plain
		/// VERIFY_IMAGE. Marking the image queued makes it the ActiveImage, and it counts as busy
		/// while released.
		/// </summary>
		internal void RequestImageVerifyAction( EslImage eslImage )
		{
			bool isLastImage = IsLastImageId( eslImage );

			if( isLastImage )
			{
				RequestImageAction( eslImage, EslCmdId.NFC_SETTINGS_CMD );
				RequestImageAction( eslImage, EslCmdId.NFC_WRITE_CMD );
			}
			RequestImageAction( eslImage, (isLastImage && eslImage.DoRefresh) ? EslCmdId.VERIFY_N_REFRESH : EslCmdId.VERIFY_IMAGE );
			eslImage.IsQueued = true;
		}

		/// <summary>
		/// Walks the list in order and keeps the id of the last image on this page that is pending
		/// and released, or 0 when there is none. When AddImage filed the colour layer before the
		/// black layer, the black layer is last, so only its verify carries the refresh and NFC
		/// commands.
		/// </summary>
		private bool IsLastImageId( EslImage eslImage )
		{
			using( rwLock.EnterReaderLock() )
			{
				// last released image on this page
				byte id = 0;
				foreach( EslImage img in this.Images.List )
				{
					if( img.Page == eslImage.Page && img.IsPending && img.IsReleased )
						id = (byte)img.Id;
				}
				return eslImage.Id == id;
			}
		}

		/// <summary>
		/// Scales brightness inversely with duty cycle and with the RGB sum in units of 255, using
		/// integer division so 510 counts as 2: 100 × 2 / (units × duty). Red at 2% gives 100, red
		/// at 50% gives 4, and white at 2% gives 33.3, truncated to 33. Results are clamped to
		/// 1..100. A duty cycle outside (0, 100] or a channel outside 0..255 throws
		/// ArgumentOutOfRangeException. An RGB sum of 0 makes the division give +∞, which is
		/// clamped to 100.
		/// </summary>
		internal int CalculateTargetBrightness( int red, int green, int blue, double dutyCycle )
		{
			// Validate that dutyCycle is between 1 and 100
			if( dutyCycle <= 0 || dutyCycle > 100 )
				throw new ArgumentOutOfRangeException( "dutyCycle", "Duty cycle must be between 1 and 100." );

			// Validate that red, green, and blue values are between 0 and 255
			if( red < 0 || red > maxRGBValue || green < 0 || green > maxRGBValue || blue < 0 || blue > maxRGBValue )
				throw new ArgumentOutOfRangeException( "RGB values must be between 0 and 255." );

			// Calculate the normalized value based on RGB values
			double normalizedValue = ( red + green + blue ) / maxRGBValue;

			// Calculate target brightness using the formula
			double targetBrightness = baselineBrightness * baselineDutyCycle / ( normalizedValue * dutyCycle );

			// Ensure the target brightness is within bounds (1-100)
			return (int)Math.Max( 1, Math.Min( targetBrightness, 100 ) );
		}

		/// <summary>
		/// Builds the per-image follow-up commands. STORE_IMAGE sends the id and page.
		/// NFC_SETTINGS_CMD is skipped for NFC labels without power and for images without NFC
		/// settings; otherwise it is tracked as a peripheral command under its own id counter.
		/// NFC_WRITE_CMD is skipped without NFC settings or for powered NFC labels, and is handed
		/// to RequestNfcWriteCommand. Every other id, including both verify commands, gets the id
		/// and packet count, optionally followed by LED and button blocks.
		/// </summary>
		internal void RequestImageAction( EslImage eslImage, EslCmdId Cmd )
		{
			if( _BaseStation == null )
				return;

			EslCmd cmd = new EslCmd( MAC, Cmd );
			int index = 0;

			if( Cmd == EslCmdId.STORE_IMAGE )
			{
				cmd.Data = new byte[ 2 ];
				BinArray.WriteByte( cmd.Data, (byte)eslImage.Id, ref index );
				BinArray.WriteByte( cmd.Data, eslImage.Page, ref index );
			}
			else if( Cmd == EslCmdId.NFC_SETTINGS_CMD )
			{
				if( Variant.HasNfc && !Variant.HasPower )
					return;
				if( eslImage.NfcSettings == null )
					return;

				this.NfcSettingsId++;
				if( NfcSettingsId == 0 )
				{
					NfcSettingsId = 1;
				}
				cmd.Data = eslImage.NfcSettings.NfcOptionsToBytes( this.NfcSettingsId );

				AddToPendingPeripheralCmds( cmd );
			}
			else if( Cmd == EslCmdId.NFC_WRITE_CMD )
			{
				if( eslImage.NfcSettings == null || ( Variant.HasNfc && Variant.HasPower ) )
					return;

				var ndef_bytes = eslImage.NfcSettings.UrlToNdefBytes();
				RequestNfcWriteCommand( 0, ndef_bytes );
				return;
			}
			else
			{
				// Packet count from the image's packet list, or 0 when the image has none.
				cmd.Data = new byte[ 3 ];
				BinArray.WriteByte( cmd.Data, (byte)eslImage.Id, ref index );
				BinArray.WriteUInt16( cmd.Data, (ushort)( eslImage.ImagePacketList?.Count ?? 0 ), ref index );
				// LED and Button settings
				if( eslImage.LedSettings != null || Variant.IsNordic )
				{
					// Variants with IsNordic set always get an LED block. Without LED settings it
					// is the 5-byte form, carrying only colour-and-mode 0xE0.
					if( eslImage.LedSettings == null )
					{
						Array.Resize( ref cmd.Data, 5 );

						ushort colorAndMode = 0xE0;

						BinArray.WriteUInt16( cmd.Data, colorAndMode, ref index );
					}
					else
					{
						var ledInfo = eslImage.LedSettings.Clone();
						var color = ledInfo.Color;
						Array.Resize( ref cmd.Data, 11 );

						VerifyLedModeAndBrightness( ref ledInfo );

						// The stored LedColor and LedMode follow the image only when the BY_API
						// bit is clear in the normalised mode.
						if( ( ledInfo.Mode & EslLedMode.BY_API ) == 0 )
						{
							// LedMode and Color is controlled by base station
							LedColor = color;
							LedMode = ledInfo.Mode;
						}
						// Packed with the colour five bits up and the mode shifted down three
						// bits, as RequestLedCommand does for IsNordic variants, whatever this
						// label's variant is.
						ushort colorAndMode = (ushort)( (ushort)color << 5 | (ushort)ledInfo.Mode >> 3 );

						BinArray.WriteUInt16( cmd.Data, colorAndMode, ref index );
						BinArray.WriteByte( cmd.Data, ledInfo.DutyCycle, ref index );
						BinArray.WriteUInt16( cmd.Data, ledInfo.Period, ref index );
						BinArray.WriteUInt16( cmd.Data, ledInfo.FlashCount, ref index );
						BinArray.WriteByte( cmd.Data, ledInfo.Brightness, ref index );
					}

					// The button block starts at byte 17, so bytes 11 to 16 stay zero. On an
					// IsNordic label without LED settings the buffer grows from 5 to 27 bytes,
					// leaving bytes 5 to 16 zero.
					if( Statusses.Variant.HasButton && eslImage.ButtonSettings != null )
					{
						var butInfo = eslImage.ButtonSettings.Clone();
						Array.Resize( ref cmd.Data, 27 );
						index = 17;
						// Each event byte holds the event in the low nibble and its target page in
						// the high nibble; event 3 on page 1 gives 0x13.
						BinArray.WriteByte( cmd.Data, (byte)( ( butInfo.ShortPressEvent & 0xF ) | ( butInfo.ShortPage << 4 ) ), ref index );
						BinArray.WriteByte( cmd.Data, (byte)( ( butInfo.LongPressEvent & 0xF ) | ( butInfo.LongPage << 4 ) ), ref index );
						BinArray.WriteByte( cmd.Data, (byte)( ( butInfo.VeryLongPressEvent & 0xF ) | ( butInfo.VLongPage << 4 ) ), ref index );
						BinArray.WriteByte( cmd.Data, (byte)( ( butInfo.DoubleClickEvent & 0xF ) | ( butInfo.DoubleClickPage << 4 ) ), ref index );
						BinArray.WriteByte( cmd.Data, (byte)( ( butInfo.TimeoutEvent & 0xF ) | ( butInfo.TimeoutPage << 4 ) ), ref index );
						// round up to next 5 minute interval
						BinArray.WriteUInt16( cmd.Data, (ushort)( ( butInfo.Timeout + 4 ) / 5 ), ref index );
						BinArray.WriteByte( cmd.Data, (byte)butInfo.LongPressTime, ref index );
						BinArray.WriteByte( cmd.Data, (byte)( ( butInfo.IndicateFailOptions << 4 ) | (byte)butInfo.IndicateOkOptions ), ref index );
						// Bit 0 is ExecuteOnSuccess and bit 1 is ExecuteOnFailure. The upper
						// nibble then gets NrOfImages - 1, because subtraction binds tighter than
						// the shift, so three images with both options give 0x23.
						byte nr_of_image = (byte)( ( butInfo.ExecuteOnSuccess ? 1 : 0 ) | ( butInfo.ExecuteOnFailure ? 2 : 0 ) );
						// NrOfImages is stored in button settings block
						nr_of_image |= (byte)( eslImage.NrOfImages - 1 << 4 );
						BinArray.WriteByte( cmd.Data, nr_of_image, ref index );
					}
				}
			}
			SendCommandToEbs( cmd );
		}

		/// <summary>
		/// Sends an IMAGE_CLEAR for a rectangle with the ClearImage flag; the IMAGE_CLEAR reply
		/// clears the flag.
		/// </summary>
		public void RequestErase( EslColors color, int x, int y, int width, int height, byte ImageId )
		{
			EslNetworkController.LogMessage( this, "RequestErase()" );

			if( _BaseStation == null )
				return;

			EslCmd cmd = GenerateEraseCmd( color, x, y, width, height, ImageId );
			SendCommandToEbs( cmd, EslCmdFlag.ClearImage );
		}

		/// <summary>
		/// Layout: image id, colour, then x, y, width and height as 16-bit values, 10 bytes in all.
		/// The values are cast to ushort, so negative coordinates wrap.
		/// </summary>
		private EslCmd GenerateEraseCmd( EslColors color, int x, int y, int width, int height, byte ImageId )
		{
			EslNetworkController.LogMessage( this, $"GenerateEraseCmd( x = {x}, y = {y}, width = {width}, height = {height} )" );
			EslCmd cmd;
			int index;

			cmd = new EslCmd( MAC, EslCmdId.IMAGE_CLEAR );
			cmd.Data = new byte[ 10 ];
			index = 0;
			BinArray.WriteByte( cmd.Data, ImageId, ref index );
			BinArray.WriteByte( cmd.Data, (byte)color, ref index );
			BinArray.WriteUInt16( cmd.Data, (ushort)x, ref index );
			BinArray.WriteUInt16( cmd.Data, (ushort)y, ref index );
			BinArray.WriteUInt16( cmd.Data, (ushort)width, ref index );
			BinArray.WriteUInt16( cmd.Data, (ushort)height, ref index );
			return cmd;
		}

		/// <summary>
		/// Forwards to the base station's Purge for this label; does nothing without a base
		/// station.
		/// </summary>
		public void Purge()
		{
			if( _BaseStation == null )
				return;
			_BaseStation.Purge( this );
		}

		/// <summary>
		/// Forwards to the same base-station Purge as the overload without arguments.
		/// </summary>
		public void Purge( EslCmdType CmdType )
		{
			if( _BaseStation == null )
				return;
			_BaseStation.Purge( this );
		}
		#endregion
		#region [ Properties ]

		public MAC_Address MAC
		{
			get { return _MAC; }
		}

		/// <summary>
		/// The MAC as a 64-bit integer, taken from MAC_Address.Int64.
		/// </summary>
		public ulong MAC64
		{
			get { return _MAC.Int64; }
		}

		/// <summary>
		/// These wrappers read and write Settings under rwLock. ProcessEslCommand also writes
		/// several Settings fields directly.
		/// </summary>
		public ushort? AssociateInterval
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.AssociateInterval;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.AssociateInterval = value;
				}
			}
		}

		public ushort? PollInterval
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.PollInterval;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.PollInterval = value;
				}
			}
		}

		/// <summary>
		/// Always false for this label type.
		/// </summary>
		public bool Encrypted
		{
			get { return false; }
		}

		/// <summary>
		/// The label's active poll interval in seconds. A value of 0 disables CheckPollTimeout and
		/// the immediate send in FirmwareUpdate, and makes CheckCommandTimeouts fall back to its
		/// fixed 5-minute limit.
		/// </summary>
		public ushort ActivePollInterval
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.ActivePollInterval;
				}
			}
		}

		/// <summary>
		/// OnPollEvent retries on every fourth poll, and image verify retries stop after 3 × 4 = 12
		/// polls.
		/// </summary>
		private static readonly ulong RETRY_AFTER_X_POLL_INTERVALS = 4;
		private static readonly ulong MAX_RETRIES_AFTER_X_POLLS = 3;
		/// <summary>
		/// Window after an input event during which image data is held back; see
		/// PostponeImageDataQueue.
		/// </summary>
		private static readonly TimeSpan ImageDataQueueDelay = TimeSpan.FromMilliseconds( 2000 );

		/// <summary>
		/// TimeSpan.MaxValue when no input event has been seen, so checks against it act as if the
		/// last input were long past.
		/// </summary>
		private TimeSpan LastInputAge
		{
			get { return !has_input_event ? TimeSpan.MaxValue : DateTime.UtcNow - last_input_time; }
		}

		/// <summary>
		/// True for two seconds after each new input event; image requests and transfers wait while
		/// it holds.
		/// </summary>
		private bool PostponeImageDataQueue
		{
			get { return LastInputAge < ImageDataQueueDelay; }
		}

		/// <summary>
		/// Incremented in OnPollEvent and reset by several outgoing requests; its value drives the
		/// retry decisions there. A null value stays null when incremented.
		/// </summary>
		public ulong? PollsReceived
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.PollsReceived;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.PollsReceived = value;
				}
			}
		}

		public ushort? PollTimeout
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.PollTimeout;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.PollTimeout = value;
				}
			}
		}

		/// <summary>
		/// Alias of the Synchronised field, without locking.
		/// </summary>
		public bool Syncronized
		{
			get { return Synchronised; }
			set { Synchronised = value; }
		}

		public ushort? PollInfoRatio
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.PollInfoRatio;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.PollInfoRatio = value;
				}
			}
		}

		public EslScanChannelType? ScanChannels
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.ScanChannels;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.ScanChannels = value;
				}
			}
		}

		public EslDisplayOptionType? DisplayOptions
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.DisplayOptions;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.DisplayOptions = value;
				}
			}
		}

		public EslLedMode? LedMode
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.LedMode;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.LedMode = value;
				}
			}
		}

		public EslLedColor? LedColor
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.LedColor;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.LedColor = value;
				}
			}
		}

		public EslNfcSettings NfcSettings
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.NfcSettings;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.NfcSettings = value;
				}
			}
		}

		public EslButtonSettings ButtonSettings
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.ButtonSettings;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.ButtonSettings = value;
				}
			}
		}

		public byte? TemperatureSetting
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.TemperatureSetting;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.TemperatureSetting = value;
				}
			}
		}

		public EslPowerSavingType? PowerSaving
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.PowerSaving;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.PowerSaving = value;
				}
			}
		}

		public EslNfcOptionType? NfcOptions
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings.NfcOptions;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Settings.NfcOptions = value;
				}
			}
		}

		/// <summary>
		/// Reads also report PeripheralCmd whenever any peripheral command is outstanding, so a
		/// read-modify-write such as WaitResponse &amp;= ~X also stores that bit. Setting None
		/// marks every outstanding peripheral command COMMAND_TIMEOUT and drops it;
		/// CheckCommandTimeouts depends on this when it gives up.
		/// </summary>
		internal EslCmdFlag WaitResponse
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return _WaitResponse | ( PeripheralCmds.Count > 0 ? EslCmdFlag.PeripheralCmd : 0 );
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					_WaitResponse = value;
					if( value == EslCmdFlag.None )
					{
						lock( PeripheralCmds )
						{
							foreach( EslCmdId key in PeripheralCmds.Keys )
							{
								Statusses.CommandStatus[ (EslCmdType)key ] = EslStatus.COMMAND_TIMEOUT;
							}
							PeripheralCmds.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// When the current command or transfer started. All command timeouts are measured from it,
		/// and ResendPeripheralCmds moves it forward.
		/// </summary>
		internal DateTime CmdStart
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return _CmdStart;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					_CmdStart = value;
				}
			}
		}

		public EslStatus Status
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.Status;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.Status = value;
				}
			}
		}

		public DateTime LastPoll
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.LastPoll;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.LastPoll = value;
				}
			}
		}

		public DateTime LastInfo
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.LastInfo;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.LastInfo = value;
				}
			}
		}

		public DateTime LastImage
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.LastImage;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.LastImage = value;
				}
			}
		}

		/// <summary>
		/// EslVariant is a reference type here, because the INFO parser sets its members through
		/// this getter. Those changes therefore land in Statusses.Variant itself.
		/// </summary>
		public EslVariant Variant
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.Variant;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.Variant = value;
				}
			}
		}

		/// <summary>
		/// The BOOTLOADER_VERSION parser formats bootloader versions as "IA…", so a second
		/// character of 'A' marks bootloader mode.
		/// </summary>
		public bool IsBootLoader
		{
			get
			{
				string version = Version;
				if( string.IsNullOrEmpty( version ) )
					return false;
				return version[ 1 ] == 'A';
			}
		}

		/// <summary>
		/// Several INFO fields rewrite single characters of this string (index 3, and sometimes 4),
		/// so that parsing expects ESL_VERSION or BOOTLOADER_VERSION to have set it first.
		/// </summary>
		public string Version
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.Version;
				}
			}
			set
			{
				using( rwLock.EnterWriterLock() )
				{
					// Some labels can have additional NFC included, we need to identify that case
					if( Statusses.Variant != EslVariant.UNKNOWN &&
						 SubVersion == null && !string.IsNullOrEmpty( value )
						 && value.Length >= 8 && value[ 3 ] == 'X' )
					{
						Statusses.Variant.HasExternalFlash = true;
					}
					Statusses.Version = value;
				}
			}
		}

		public string SubVersion
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.SubVersion;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.SubVersion = value;
				}
			}
		}

		public InputResponseType LastInputResponse { get; set; }

		/// <summary>
		/// The setter casts to EbsBaseStation, so assigning any other station type throws
		/// InvalidCastException; null is accepted.
		/// </summary>
		public EslBaseStation BaseStation
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return _BaseStation;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					_BaseStation = (EbsBaseStation)value;
				}
			}
		}

		public BatteryLevels? BatteryStatus
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.BatteryStatus;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.BatteryStatus = value;
				}
			}
		}

		public float? BatteryVoltage
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.BatteryVoltage;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.BatteryVoltage = value;
				}
			}
		}

		/// <summary>
		/// Average of the stored readings in integer arithmetic (40, 50 and 61 average to 50), or
		/// null when there are none. The getter also writes the result to Statusses.LQI.
		/// </summary>
		public int? lqi
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					lock( _lqi_list )
					{
						if( _lqi_list.Count != 0 )
						{
							int lqi = 0;
							foreach( byte v in _lqi_list )
								lqi += v;
							Statusses.LQI = lqi / _lqi_list.Count;
						}
						else
						{
							Statusses.LQI = null;
						}
						return Statusses.LQI;
					}
				}
			}
		}

		/// <summary>
		/// Size of the LQI moving-average window. The same value is also added as an offset to raw
		/// LQI readings and used as the divisor for ActiveFastPollInterval and the sync poll
		/// interval.
		/// </summary>
		const int LQI_MOVING_AVG_CNT = 10;

		/// <summary>
		/// Before adding a reading, pads the history with zero readings for missed polls: one zero
		/// for each whole poll interval by which the gap exceeds interval + 3 s, at most 10. With a
		/// 30 s interval and 100 s since the last poll, gaps of 100, 70 and 40 s exceed 33 s, so
		/// three zeros are added. The new reading is then appended and the list trimmed to the last
		/// 10. ProcessEslCommand calls this before updating LastPoll, so the gap is measured from
		/// the previous poll.
		/// </summary>
		private void UpdateLqi( byte value )
		{
			using( rwLock.EnterWriterLock() )
			{
				lock( _lqi_list )
				{
					// Workaround: On a EE44x that does not report LQI we need to clear the LQI list
					// after a failure to poll.
					if( _lqi_list.Count != 0 && HasInfo && !IsBusy && !IsFirmwareBusy )
					{
						int n = 0;
						// With an active poll interval of 0 the gap never shrinks, so once more
						// than 3 s have passed, only the cap of 10 zeros ends the loop.
						while( ( DateTime.UtcNow - LastPoll ) - TimeSpan.FromSeconds( Settings.ActivePollInterval * n ) > TimeSpan.FromSeconds( Settings.ActivePollInterval + 3 ) )
						{
							_lqi_list.Add( (byte)0 );
							n++;
							if( n == LQI_MOVING_AVG_CNT )
							{
								break;
							}
						}
					}
					_lqi_list.Add( value );
					while( _lqi_list.Count > LQI_MOVING_AVG_CNT )
						_lqi_list.RemoveAt( 0 );
				}
				Statusses.LQI = lqi;
			}
		}

		/// <summary>
		/// Same averaging as lqi, over the readings the label reported through RX_LQI.
		/// </summary>
		public int? lqi_rx
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					lock( _lqi_rx_list )
					{
						if( _lqi_rx_list.Count != 0 )
						{
							int lqi = 0;
							foreach( byte v in _lqi_rx_list )
								lqi += v;
							Statusses.LQI_RX = lqi / _lqi_rx_list.Count;
						}
						else
						{
							Statusses.LQI_RX = null;
						}
						return Statusses.LQI_RX;
					}
				}
			}
		}

		/// <summary>
		/// Same padding and trimming as UpdateLqi, applied to the RX history.
		/// </summary>
		private void UpdateLqiRx( byte value )
		{
			using( rwLock.EnterWriterLock() )
			{
				lock( _lqi_rx_list )
				{
					// Workaround: On a EE44x that does not report LQI we need to clear the LQI list
					// after a failure to poll.
					if( _lqi_rx_list.Count != 0 && HasInfo && !IsBusy && !IsFirmwareBusy )
					{
						int n = 0;
						while( ( DateTime.UtcNow - LastPoll ) - TimeSpan.FromSeconds( Settings.ActivePollInterval * n ) > TimeSpan.FromSeconds( Settings.ActivePollInterval + 3 ) )
						{
							_lqi_rx_list.Add( (byte)0 );
							n++;
							if( n == LQI_MOVING_AVG_CNT )
							{
								break;
							}
						}
					}
					_lqi_rx_list.Add( value );
					while( _lqi_rx_list.Count > LQI_MOVING_AVG_CNT )
						_lqi_rx_list.RemoveAt( 0 );
				}
				Statusses.LQI_RX = lqi_rx;
			}
		}

		/// <summary>
		/// Id of the image the label reports as shown. Set by INFO, verify and refresh replies, and
		/// cleared by default-image and factory resets.
		/// </summary>
		public int? ImageId
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.ImageId;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.ImageId = value;
				}
			}
		}

		public bool HasInfo
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.HasInfo;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.HasInfo = value;
				}
			}
		}

		/// <summary>
		/// True when ImageId is 0 outside bootloader mode; a null ImageId gives false.
		/// </summary>
		public bool HasDefaultImage
		{
			get
			{
				return (int?)ImageId == 0 && !IsBootLoader;
			}
		}

		public ushort? BootCounter
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.BootCounter;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.BootCounter = value;
				}
			}
		}

		public sbyte? Temperature
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.Temperature;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.Temperature = value;
				}
			}
		}

		public EslStatusses StatusInfo
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses;
				}
			}
		}

		public EslSettings SettingsInfo
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Settings;
				}
			}
		}

		public ushort? WhiteListedLanId
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return Statusses.WhiteListedLanId;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					Statusses.WhiteListedLanId = value;
				}
			}
		}

		/// <summary>
		/// Count reported by the label through WHITE_LIST_CNT, or set by UpdateWhiteList when it
		/// sends. UpdateWhiteList compares it with the local list to skip redundant sends.
		/// </summary>
		public byte? WhiteListCount
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return _WhiteListedCount;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					_WhiteListedCount = value;
				}
			}
		}
		/// <summary>
		/// Null until the label reports WHITE_LIST_CRC_H, and UpdateWhiteList does nothing while it
		/// is null.
		/// </summary>
		public ushort? WhiteListCrc
		{
			get
			{
				using( rwLock.EnterReaderLock() )
				{
					return _WhiteListCrc;
				}
			}
			internal set
			{
				using( rwLock.EnterWriterLock() )
				{
					_WhiteListCrc = value;
				}
			}
		}
		#endregion
		#region [ public ImageList class ]
		/// <summary>
		/// Holds every image layer of the label, one EslImage per page and colour layer. Each entry
		/// moves through the IsPending, IsReleased and IsQueued flags, from which IsDirty and
		/// IsBusy are derived. Changes to the list take the list's own lock.
		/// </summary>
		internal class ImageList
		{
			internal List<EslImage> _Images = new List<EslImage>();
			private ReaderWriterLock rwLock = new ReaderWriterLock();

			// Constructor.
			public ImageList()
			{
			}

			public void Add( EslImage Image )
			{
				using( rwLock.EnterWriterLock() )
				{
					_Images.Add( Image );
				}
			}

			/// <summary>
			/// The replaced image's bitmap reference is cleared before its slot is overwritten.
			/// </summary>
			public void Replace( int index, EslImage Image )
			{
				using( rwLock.EnterWriterLock() )
				{
					_Images[ index ].Bitmap = null;
					_Images[ index ] = Image;
				}
			}

			/// <summary>
			/// Removes only the first image whose id byte matches. The loop breaks right after the
			/// removal, so the enumerator is never advanced past the change.
			/// </summary>
			public void Remove( byte ImageId )
			{
				using( rwLock.EnterWriterLock() )
				{
					foreach( EslImage image in _Images )
					{
						if( (byte)image.Id == ImageId )
						{
							image.Bitmap = null;
							_Images.Remove( image );
							break;
						}
					}
				}
			}

			/// <summary>
			/// Removes the first image on the page whose colour bit (id &amp; 0x80) matches
			/// colorLayer: true selects the colour layer, false the black one.
			/// </summary>
			public void RemoveLayer( byte page, bool colorLayer)
			{
				using( rwLock.EnterWriterLock() )
				{
					int layer;
					if( ( layer = _Images.FindIndex( img => img.Page == page && ( (img.Id & 0x80) != 0 == colorLayer) ) ) >= 0 )
					{
						_Images[ layer ].Bitmap = null;
						_Images.RemoveAt( layer );
					}
				}
			}

			public void Clear()
			{
				using( rwLock.EnterWriterLock() )
				{
					foreach(EslImage image in _Images)
						image.Bitmap = null;
					_Images.Clear();
				}
			}

			public int Count
			{
				get
				{
					using( rwLock.EnterReaderLock() )
					{
						return _Images.Count;
					}
				}
			}

			public EslImage Find( byte ImageID )
			{
				using( rwLock.EnterReaderLock() )
				{
					return _Images.Find( obj => (byte)obj.Id == ImageID );
				}
			}

			/// <summary>
			/// Returns the live list itself; the lock covers only the return, not the caller's
			/// iteration.
			/// </summary>
			public List<EslImage> List
			{
				get
				{
					using( rwLock.EnterReaderLock() )
					{
						return _Images;
					}
				}
			}

			/// <summary>
			/// Total of clear and data packets across all images, including images that are not
			/// pending. RequestImageUpdate sends this figure.
			/// </summary>
			public int PacketCount
			{
				get
				{
					using( rwLock.EnterReaderLock() )
					{
						int packetCount = 0;
						foreach( EslImage image in _Images)
						{
							if( image.ClearPacketList != null )
								packetCount += image.ClearPacketList.Count;
							if( image.ImagePacketList != null )
								packetCount += image.ImagePacketList.Count;
						}
						return packetCount;
					}
				}
			}

			/// <summary>
			/// First image with IsQueued set, in list order, or null. The resend and timeout paths
			/// treat it as the image in transfer.
			/// </summary>
			public EslImage ActiveImage
			{
				get
				{
					using( rwLock.EnterReaderLock() )
					{
						foreach( EslImage image in _Images )
						{
							if( image.IsQueued )
								return image;
						}
						return null;
					}
				}
			}

			/// <summary>
			/// Id of the last pending image in list order, or 0 when there is none;
			/// StartImageUpdate logs it.
			/// </summary>
			public int PendingImgId
			{
				get
				{
					using( rwLock.EnterWriterLock() )
					{
						int id = 0;
						foreach( EslImage img in _Images )
						{
							if( img.IsPending )
							{
								id = img.Id;
							}
						}
						return id;
					}
				}
			}

			/// <summary>
			/// True when some image is released and either pending or queued; the label's IsPending
			/// reads this.
			/// </summary>
			public bool IsDirty
			{
				get
				{
					using( rwLock.EnterReaderLock() )
					{
						foreach( EslImage image in _Images )
						{
							if( ( image.IsPending || image.IsQueued ) && image.IsReleased )
								return true;
						}
						return false;
					}
				}
			}

			/// <summary>
			/// True when some image is both released and queued, meaning a transfer or verify is in
			/// progress.
			/// </summary>
			public bool IsBusy
			{
				get
				{
					using( rwLock.EnterReaderLock() )
					{
						foreach( EslImage image in _Images )
						{
							if( image.IsQueued && image.IsReleased )
								return true;
						}
						return false;
					}
				}
			}
		}
		#endregion
		#region [ Public Properties / Methods ]
		public bool IsBusy { get { return Images.IsBusy; } }
		/// <summary>
		/// Clears the pending, queued and released flags of every image without removing any, so
		/// nothing further is sent.
		/// </summary>
		public void DequeueAll()
		{
			foreach( EslImage image in Images.List )
			{
				image.IsPending = false;
				image.IsQueued = false;
				image.IsReleased = false;
			}
		}
		/// <summary>
		/// Clears the three state flags of the image with this id byte, and returns false when no
		/// image has that id. Verify and refresh replies use it to retire a finished layer.
		/// </summary>
		public bool Dequeue( byte ImageId )
		{
			EslImage image = Images.Find( ImageId );
			if( image != null )
			{
				image.IsPending = false;
				image.IsQueued = false;
				image.IsReleased = false;
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// True while a firmware request or firmware transfer flag is set. It reads the field
		/// directly rather than through the WaitResponse getter.
		/// </summary>
		internal bool IsFirmwareBusy
		{
			get
			{
				bool isFirmwareBusy = false;
				using( rwLock.EnterReaderLock() )
				{
					if( ( _WaitResponse & ( EslCmdFlag.FirmwareUpdateRequest | EslCmdFlag.FirmwareUpdateBusy ) ) != 0 )
					{
						isFirmwareBusy = true;
					}
				}
				return isFirmwareBusy;
			}
		}
		public bool IsPending { get { return Images.IsDirty; } }

		/// <summary>
		/// Set by FirmwareUpdate when firmware is waiting to be sent. OnPollEvent starts the
		/// request while it is set and no firmware work is in progress.
		/// </summary>
		public bool IsFirmwareDirty
		{
			get { return _IsFirmwareDirty; }
			set { _IsFirmwareDirty = value; }
		}
		#endregion
		#region [ Protocol events ]
		/// <summary>
		/// Handles one command received from the label through ebs. Adopts ebs as the current base
		/// station, updates the poll time and link quality, then dispatches on the command id:
		/// association results, INFO status fields, reset, poll interval, image transfer, refresh
		/// and verify replies, firmware progress, error reports, input events, sync replies and
		/// peripheral acknowledgements. Most cases clear the WaitResponse flag their request set
		/// and raise the matching base-station event.
		/// </summary>
		public void ProcessEslCommand( Cmd cmd, EslBaseStation ebs )
		{
			BaseStation = (EbsBaseStation)ebs;

			// A second POLL within one second of the previous one is dropped before anything is
			// updated.
			if( ( DateTime.UtcNow - LastPoll < TimeSpan.FromSeconds( 1 ) ) && cmd.CmdId == (byte)EslCmdId.POLL )
				return;
			if( cmd.CmdId == (byte)EslCmdId.POLL && cmd.Data.Length != 0 )
			{
				// The first data byte is the raw link quality, stored with an offset of 10. A raw
				// value above 245 wraps in the byte cast; 250 becomes 4.
				UpdateLqi( (byte)( cmd.Data[ 0 ] + LQI_MOVING_AVG_CNT ) );
			}
			LastPoll = DateTime.UtcNow;

			// While the label is marked ASSOCIATED, both LQI histories are cleared on every
			// message, and any command id above 3 reports the association again.
			if( Status == EslStatus.ASSOCIATED )
			{
				lock( _lqi_list )
				{
					_lqi_list.Clear();
				}
				lock( _lqi_rx_list )
				{
					_lqi_rx_list.Clear();
				}

				if( cmd.CmdId > 3 )
					OnAssociateEvent();
			}
			switch( (EslCmdId)cmd.CmdId )
			{
				case EslCmdId.POLL:
					if( Status == EslStatus.ASSOCIATED )
					{
						OnAssociateEvent();
					}
					else
					{
						OnPollEvent();
					}
					break;
				// Result 1 means joined: the LanId wait ends, and the label counts as associated
				// only if the reply names this base station's channel and PanId, otherwise as
				// disassociated. Results 2 and 3 end a Disassociate wait, and result 2 also marks
				// the label disassociated. Any other result, or an empty reply, counts as
				// associated.
				case EslCmdId.ASSOCIATE:
					if( cmd.Data.Length != 0 )
					{
						int index = 0;

						byte result = BinArray.ReadByte( cmd.Data, ref index );
						if( result == 1 ) // successfully connected
						{
							WaitResponse &= ~EslCmdFlag.UpdateLanId;
							if( cmd.Data.Length >= 4 )
							{
								byte channel = BinArray.ReadByte( cmd.Data, ref index );
								ushort pan = BinArray.ReadUInt16( cmd.Data, ref index );
								if( _BaseStation?.Channel == channel && _BaseStation?.PanId == pan )
								{
									OnAssociateEvent();
									break;
								}
							}
							OnDisassociateEvent();
						}
						else if( result == 2 || result == 3 )
						{
							WaitResponse &= ~EslCmdFlag.Disassociate;
							if( result == 2 )
								OnDisassociateEvent();
						}
						else
						{
							OnAssociateEvent();
						}
					}
					else
					{
						OnAssociateEvent();
					}
					break;
				// Parses a sequence of one-byte tags, each followed by a value whose size depends
				// on the tag, so parsing stops at an unknown tag. The loop needs at least one byte
				// after each tag. Some tags depend on earlier ones in the same message:
				// REPORT_RATIO sets roaming_blocked for a later IMAGE_ID or SEC_SINCE_LAST_POLL,
				// and SUBPROCESSOR_VERSION edits the Version written by ESL_VERSION.
				case EslCmdId.INFO:
					int i = 0;
					bool roaming_blocked = false;
					while( i < cmd.Data.Length - 1 )
					{
						switch( (EslInfoIds)cmd.Data[ i++ ] )
						{
							case EslInfoIds.DISPLAY_VARIANT:
								HasInfo = true;
								Statusses.LastInfo = DateTime.UtcNow;
								byte display_variant = BinArray.ReadByte( cmd.Data, ref i );
								// The low five bits become a letter by ORing in 0x40, so 0x43
								// gives 'C'. The top three bits (FEATURE_MASK) select the colour,
								// power and NFC features below.
								Variant.DisplayType = DisplayVariant.FromShortString( (char)( ( display_variant & VARIANT_MASK ) | 0x40 ) );
								Variant.ShortStringVariant = (char)( ( display_variant & VARIANT_MASK ) | 0x40 );
								// For example, 0x62 has the features 0x60 (RED_TYPE) and the
								// letter 'B'.
								switch( display_variant & FEATURE_MASK )
								{
									case BLACK_TYPE:
										if( !Variant.IsNordic && Variant.Range != RangeVariant.EE3_RANGE )
											Variant.Range = Variant.HasExternalFlash ? RangeVariant.ME_RANGE : RangeVariant.PE_RANGE;
										Variant.ColorInfo = ColorVariant.BW;
										break;
									case BLACK_N_POWER:
										Variant.Range = RangeVariant.PE_RANGE;
										Variant.ColorInfo = ColorVariant.BW;
										break;
									case RED_TYPE:
										if( !Variant.IsNordic && Variant.Range != RangeVariant.EE3_RANGE )
											Variant.Range = Variant.HasExternalFlash ? RangeVariant.ME_RANGE : RangeVariant.PE_RANGE;
										Variant.ColorInfo = ColorVariant.BWR;
										break;
									case BLACK_N_POWER_N_NFC:
										Variant.Range = RangeVariant.PE_RANGE;
										Variant.ColorInfo = ColorVariant.BW;
										Variant.HasNfc = true;
										break;
									case RED_N_POWER_N_NFC:
										Variant.Range = RangeVariant.PE_RANGE;
										Variant.ColorInfo = ColorVariant.BWR;
										Variant.HasNfc = true;
										break;
									case RED_N_POWER:
										Variant.Range = RangeVariant.PE_RANGE;
										Variant.ColorInfo = ColorVariant.BWR;
										Variant.HasNfc = false;
										break;
									case RED_N_NFC:
										// Default to EE3, overrule when flash flag is set
										Variant.Range = RangeVariant.EE3_RANGE;
										Variant.ColorInfo = ColorVariant.BWR;
										Variant.HasNfc = true;
										break;
									case RED_YELLOW_TYPE:
										// Default to EE3, overrule when flash flag is set
										if( !Variant.IsNordic )
											Variant.Range = RangeVariant.EE3_RANGE;
										Variant.ColorInfo = ColorVariant.BWRY;
										Variant.HasNfc = false;
										break;
								}
								break;
							case EslInfoIds.ESL_VERSION:
								ushort v = BinArray.ReadUInt16( cmd.Data, ref i );
								// Values below 52 are moved up by 0x100, so 20 is shown as 276.
								if( v < 52 )
									v += 0x100;
								char variant = '?';
								// Picks the letter after 'I': 'Y' for red and yellow; 'S' or 'T'
								// for powered red or yellow labels with or without NFC; 'N' or 'R'
								// for unpowered ones; 'L' or 'P' for powered labels without
								// colour; 'B' otherwise. A powered red NFC label with version 140
								// gives "IS" + short name + "V0140".
								if( Variant.HasYellow && Variant.HasRed ) variant = 'Y'; else if( Variant.IsYellow || Variant.IsRed )
								{
									if( Variant.HasPower ) variant = Variant.HasNfc ? 'S' : 'T'; else variant = Variant.HasNfc ? 'N' : 'R';
								}
								else if( Variant.HasPower )
								{
									variant = Variant.HasNfc ? 'L' : 'P';
								}
								else
								{
									variant = 'B';
								}
								Version = string.Format( "I{0:c}{1:s}V{2:d04}", variant, Variant.ToShortString(), v );
								if( Variant != EslVariant.EE200 && Variant != EslVariant.EE201 && Variant != EslVariant.EE202 )
								{
									Temperature = null;
								}
								break;
							// A raw value of 0 means powered by the base station and 1 means
							// charging. Anything else is hundredths of a volt (295 is 2.95 V),
							// from which Battery.GetBatteryStatus derives the level.
							case EslInfoIds.BATT_VOLTAGE:
								ushort batt = BinArray.ReadUInt16( cmd.Data, ref i );
								// charging, external power
								if( batt == 0 || batt == 1 )
								{
									BatteryStatus = (BatteryLevels)( batt == 1 ? BatteryLevels.CHARGING : BatteryLevels.BASE_STATION );
								}
								// actual battery voltage
								else
								{
									BatteryVoltage = batt / 100.0f;
									BatteryStatus = Battery.GetBatteryStatus( this );
								}
								break;
							case EslInfoIds.ASSOCIATE_INTERVAL:
								Settings.AssociateInterval = BinArray.ReadUInt16( cmd.Data, ref i );
								break;
							// The active interval only grows here. Its fast counterpart is a tenth
							// of the poll interval rounded up; 25 s gives 3.
							case EslInfoIds.POLLING_INTERVAL:
								Settings.PollInterval = BinArray.ReadUInt16( cmd.Data, ref i );
								if( Settings.PollInterval > Settings.ActivePollInterval )
								{
									Settings.ActivePollInterval = Settings.PollInterval.Value;
									Settings.ActiveFastPollInterval = (ushort)( ( Settings.PollInterval + 9 ) / LQI_MOVING_AVG_CNT );
								}
								break;
							case EslInfoIds.POLLING_TIMEOUT:
								Settings.PollTimeout = (ushort)BinArray.ReadByte( cmd.Data, ref i );
								break;
							// RX readings also seed the TX history while its average is null, so
							// lqi has a value before the first poll with data.
							case EslInfoIds.RX_LQI:
								byte v2 = BinArray.ReadByte( cmd.Data, ref i );
								UpdateLqiRx( (byte)( v2 + LQI_MOVING_AVG_CNT ) );
								if( lqi == null )
									UpdateLqi( (byte)( v2 + LQI_MOVING_AVG_CNT ) );
								break;
							case EslInfoIds.IMAGE_ID:
								byte infoImgId = BinArray.ReadByte( cmd.Data, ref i );
								// Skipped when roaming is enabled and an earlier REPORT_RATIO in
								// this message blocked it.
								if( roaming_blocked && Config.RoamingEnabled )
								{
									break;
								}
								ImageId = infoImgId;
								// With bit 0x80 set, the id is stored as (id & 0x7F) - 1: 0x85
								// gives 4, and 0x80 gives 65535 through the ushort cast.
								if( ( ImageId & 0x80 ) != 0 )
								{
									ImageId = (ushort)( ( ImageId & 0x7F ) - 1 );
								}
								break;
							// roaming_blocked is set when no RX link quality has been recorded
							// yet; only tags after this one in the same message see it.
							case EslInfoIds.REPORT_RATIO:
								Settings.PollInfoRatio = BinArray.ReadUInt16( cmd.Data, ref i );
								roaming_blocked = _lqi_rx_list.Count == 0;
								break;
							case EslInfoIds.BOOT_COUNTER:
								BootCounter = BinArray.ReadUInt16( cmd.Data, ref i );
								break;
							case EslInfoIds.TEMPERATURE_FACT:
								byte temp = BinArray.ReadByte( cmd.Data, ref i );
								if( Variant != EslVariant.EE200 && Variant != EslVariant.EE201 && Variant != EslVariant.EE202 )
								{
									Temperature = (sbyte)temp;
								}
								else
								{
									Settings.TemperatureSetting = temp;
								}
								break;
							case EslInfoIds.CHANNEL_LIST:
								Settings.ScanChannels = (EslScanChannelType)( BinArray.ReadUInt16( cmd.Data, ref i ) << 11 );
								break;
							// FLIPPED_EBS is folded into the plain FLIPPED flag before the options
							// are stored.
							case EslInfoIds.DISPLAY_OPTIONS:
								EslDisplayOptionType options = (EslDisplayOptionType)BinArray.ReadByte( cmd.Data, ref i );
								if( ( options & EslDisplayOptionType.FLIPPED_EBS ) == EslDisplayOptionType.FLIPPED_EBS )
								{
									options &= ~EslDisplayOptionType.FLIPPED_EBS;
									options |= EslDisplayOptionType.FLIPPED;
								}
								Settings.DisplayOptions = options;
								break;
							// Depending on the display type and the value, the subprocessor
							// version either rewrites the fourth character of Version (sometimes
							// the fifth as well) or fills SubVersion. These rewrites need Version
							// to hold at least four characters, or five for the 'H' form.
							case EslInfoIds.SUBPROCESSOR_VERSION:
								ushort spVersion = BinArray.ReadUInt16( cmd.Data, ref i );
								var displayType = Variant.DisplayType;
								// EslVariant.EE440 gets a fixed prefix followed by the value's
								// hundreds and remainder as two-digit numbers, so 1203 gives 12
								// and 03.
								if( Variant == EslVariant.EE440 )
									SubVersion = String.Format( "PICO{0:d02}{1:d02}", ( spVersion / 100 ), ( spVersion % 100 ) );
								else if( ( displayType == DisplayVariant.EPD_214 ) ||
										   ( displayType == DisplayVariant.EPD_266 ) ||
										   ( displayType == DisplayVariant.EPD_266_HD ) ||
										   ( displayType == DisplayVariant.EPD_290 ) ||
										   ( displayType == DisplayVariant.EPD_350 ) ||
										   ( displayType == DisplayVariant.EPD_4xx ) ||
										   ( displayType == DisplayVariant.EPD_583 ) ||
										   ( displayType == DisplayVariant.EPD_7xx ) ||
										   ( displayType == DisplayVariant.EPD_1160 ) ||
										   ( displayType == DisplayVariant.EPD_154 ) ||
										   ( displayType == DisplayVariant.EPD_154_HD ) ||
										   ( displayType == DisplayVariant.EPD_200 ) ||
										   ( displayType == DisplayVariant.EPD_213 ) ||
										   ( displayType == DisplayVariant.EPD_7xx_HD ) ||
										   ( displayType == DisplayVariant.EPD_1330 ) )
								{
									// Labels with both power and NFC accept only a plain uppercase
									// letter; any other value is ignored.
									if( Variant.HasPower && Variant.HasNfc )
									{
										if( spVersion >= 'A' && spVersion <= 'Z' )
										{
											Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
										}
									}
									else if( spVersion == 'F' )
									{
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
										// 'F' also marks the variant as low-temperature.
										Variant.LowTemperature = true;
									}
									else if( spVersion == 'N' )
									{
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
									}
									else if( spVersion == 'S' || spVersion == 'M' )
									{
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
										// 'M' and 'S' choose between the EE_4_MHZ and EE_2_4GHZ
										// ranges.
										Variant.Range = spVersion == 'M' ? RangeVariant.EE_4_MHZ : RangeVariant.EE_2_4GHZ;
									}
									else if( spVersion == 'C' )
									{
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
										Variant.Range = RangeVariant.LSL_RANGE;
										if( Variant.DisplayType == DisplayVariant.EPD_4xx || Variant.DisplayType == DisplayVariant.EPD_7xx_HD )
										{
											Variant.BatteryType = BatteryTypes.AAA;
										}
									}
									else if( spVersion == 'A' )
									{
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
										Variant.Range = RangeVariant.SE_A_RANGE;
									}
									else if( spVersion == 'X' )
									{
										// Sets battery type NFC, or AA for an EslVariant.EE150 in
										// bootloader mode; AAA overrides both for EPD_4xx and
										// EPD_7xx displays.
										Variant.BatteryType = IsBootLoader && Variant == EslVariant.EE150 ? BatteryTypes.AA : BatteryTypes.NFC;
										Variant.Range = RangeVariant.EE3_RANGE;
										if( Variant.DisplayType == DisplayVariant.EPD_4xx || Variant.DisplayType == DisplayVariant.EPD_7xx )
										{
											Variant.BatteryType = BatteryTypes.AAA;
										}
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
									}
									else if( ( ( spVersion & 0xFF ) >= 'A' && ( spVersion & 0xFF ) <= 'Z' ) && ( ( spVersion >> 8 ) == 'H' ) )
									{
										// When the low byte is a letter and the high byte is 'H',
										// both characters are written at indices 3 and 4; 0x4846
										// puts "FH" there.
										Version = Version.Substring( 0, 3 ) + (char)( spVersion & 0xFF ) + (char)( spVersion >> 8 ) + Version.Substring( 5 );
									}
									else if( ( spVersion & 0xFF ) >= 'A' && ( spVersion & 0xFF ) <= 'Z' )
									{
										// Other uppercase low bytes become SubVersion "M0C" plus
										// the letter, with the high byte appended in hex when
										// non-zero: 0x0247 gives "M0CG_02".
										if( spVersion >= 'A' && spVersion <= 'Z' )
											SubVersion = String.Format( "M0C{0:c}", (char)( spVersion & 0xFF ) );
										else
											SubVersion = String.Format( "M0C{0:c}_{1:X02}", (char)( spVersion & 0xFF ), ( spVersion >> 8 ) );
									}
									else if( ( spVersion & 0xFF ) >= 'a' && ( spVersion & 0xFF ) <= 'z' )
									{
										// Lowercase low bytes are shown in upper case after "X07":
										// 0x0262 gives "X07B_02".
										if( spVersion >= 'a' && spVersion <= 'z' )
											SubVersion = String.Format( "X07{0:c}", (char)( ( spVersion & 0xFF ) - 32 ) );
										else
											SubVersion = String.Format( "X07{0:c}_{1:X02}", (char)( ( spVersion & 0xFF ) - 32 ), ( spVersion >> 8 ) );
									}
								}
								else
								{
									// For other display types, a plain uppercase letter replaces
									// the fourth character, and any other value is kept as four
									// hex digits; 0x1A2B gives "1A2B".
									if( spVersion >= 'A' && spVersion <= 'Z' )
									{
										Version = Version.Substring( 0, 3 ) + (char)spVersion + Version.Substring( 4 );
									}
									else
									{
										SubVersion = string.Format( "{0:X04}", spVersion );
									}
								}
								break;
							case EslInfoIds.CHANNEL_LIST_EXT:
								Settings.ScanChannels = (EslScanChannelType)BinArray.ReadUInt32( cmd.Data, ref i );
								break;
							case EslInfoIds.ACTIVE_POLL_INTERVALS:
								Settings.ActivePollInterval = BinArray.ReadUInt16( cmd.Data, ref i );
								// The second value becomes ActiveFastPollInterval, divided by 10
								// and rounded up.
								Settings.ActiveFastPollInterval = (ushort)( ( BinArray.ReadUInt16( cmd.Data, ref i ) + 9 ) / LQI_MOVING_AVG_CNT );
								break;
							// Bootloader mode rewrites Version as "IA" + short name + four digits,
							// which IsBootLoader detects; the log line appears only when entering
							// that mode. The variant is then re-derived from the MAC whenever the
							// lookup knows it.
							case EslInfoIds.BOOTLOADER_VERSION:
								ushort boot_v = BinArray.ReadUInt16( cmd.Data, ref i );
								if( string.IsNullOrEmpty( Version ) || !Version.Contains( "IA" ) )
									EslNetworkController.LogMessage( this, "ESL in bootloader mode detected" );
								Version = string.Format( "IA{1:s}V{0:d04}", boot_v, Variant.ToShortString() );
								EslVariant eslVariant = EslNetworkController.EslVariantByAddress( MAC );
								if( eslVariant != EslVariant.UNKNOWN )
									Variant = eslVariant;
								break;
							// The label reports how many seconds ago it last polled, so LastPoll
							// is backdated by that amount.
							case EslInfoIds.SEC_SINCE_LAST_POLL:
								ushort seconds = BinArray.ReadUInt16( cmd.Data, ref i );
								if( roaming_blocked && Config.RoamingEnabled )
								{
									break;
								}
								LastPoll = DateTime.UtcNow - TimeSpan.FromSeconds( seconds );
								// ESL is last_seen on a higher AP and has changed to another AP with missing LQI metrics (unplanned roaming)
								if( Settings.ActivePollInterval + 3 < seconds )
								{
									// Give pollInterval a chance to recover before adding possibly more poorer LQI readings, otherwise roaming might not work with ID1 / EVO
									UpdateLqi( LQI_MOVING_AVG_CNT );
									UpdateLqiRx( LQI_MOVING_AVG_CNT );
								}
								break;
							case EslInfoIds.WHITE_LIST_LAN_ID:
								WhiteListedLanId = BinArray.ReadUInt16( cmd.Data, ref i );
								break;
							case EslInfoIds.WHITE_LIST_CNT:
								WhiteListCount = BinArray.ReadByte( cmd.Data, ref i );
								break;
							case EslInfoIds.TEMPERATURE_RANGE:
								byte temp_range = BinArray.ReadByte( cmd.Data, ref i );
								if( Variant != EslVariant.EE200 && Variant != EslVariant.EE201 && Variant != EslVariant.EE202 )
								{
									// For most variants, the range value is ORed into the high
									// nibble of an already known temperature. EE200, EE201 and
									// EE202 store it as the temperature itself.
									if( Temperature != null )
										Temperature = (sbyte)( Temperature | (sbyte)( temp_range << 4 ) );
									else
										Temperature = (sbyte)temp_range;
								}
								else
								{
									Temperature = (sbyte)temp_range;
								}
								break;
							case EslInfoIds.POWER_SAVING_MODE:
								// Only the low two bits carry the power saving mode.
								byte psMode = (byte)( BinArray.ReadByte( cmd.Data, ref i ) & 0x3 );
								PowerSaving = (EslPowerSavingType)psMode;
								break;
							case EslInfoIds.CARD_OPTIONS:
								ushort nfcOptions = BinArray.ReadByte( cmd.Data, ref i );
								// NdefPrepared is always masked out of the stored options.
								NfcOptions = (EslNfcOptionType)( nfcOptions & ~(int)EslNfcOptionType.NdefPrepared );
								break;
							// The high byte replaces the whole CRC and the low byte is ORed in
							// afterwards, so CRC_H must come before CRC_L in the message.
							case EslInfoIds.WHITE_LIST_CRC_H:
								WhiteListCrc = (ushort)( BinArray.ReadByte( cmd.Data, ref i ) << 8 );
								break;
							case EslInfoIds.WHITE_LIST_CRC_L:
								WhiteListCrc = (ushort)( WhiteListCrc | BinArray.ReadByte( cmd.Data, ref i ) );
								break;
							// The value is read only to move past it.
							case EslInfoIds.NORDIC_OPTIONS:
								byte nordicOptions = BinArray.ReadByte( cmd.Data, ref i );
								break;
							case EslInfoIds.FRAME_SEQ_NR:
								// NOTE: Not handled
								break;
							default:
								i = cmd.Data.Length;
								break;
						}
					}
					// After parsing, an associated label reports the association again; any other
					// label is marked INFO_RECEIVED and handled like a poll.
					if( Status == EslStatus.ASSOCIATED )
					{
						OnAssociateEvent();
					}
					else
					{
						Status = EslStatus.INFO_RECEIVED;
						OnPollEvent();
					}
					if( ( WaitResponse & EslCmdFlag.RequestSetting ) == EslCmdFlag.RequestSetting )
					{
						WaitResponse &= ~EslCmdFlag.RequestSetting;
						Status = EslStatus.INFO_RECEIVED;
						_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					}
					// A firmware transfer counts as finished once the version the label reports
					// equals the one loaded on the base station.
					if( IsFirmwareBusy && Version != null && _BaseStation != null && _BaseStation.HasFirmwareLoaded )
					{
						if( _BaseStation.FirmwareLoaded.Equals( Version ) )
						{
							_BaseStation.OnEslFirmwareUpdateCompleteEvent( this );
						}
					}
					break;
				// The first data byte is compared with the reset types. DEACTIVATE marks the label
				// DEACTIVATED; DEFAULT_IMAGE on an IsNordic label keeps it associated with ImageId
				// 0; everything else counts as disassociated. OnDisassociateEvent leaves
				// DEACTIVATED in place.
				case EslCmdId.RESET:
					bool set_disassociate = true;
					if( cmd.Data.Length != 0 && cmd.Data[ 0 ] == (byte)EslResetType.DEACTIVATE )
						Status = EslStatus.DEACTIVATED;
					else if( cmd.Data.Length != 0 && cmd.Data[ 0 ] == (byte)EslResetType.DEFAULT_IMAGE && Variant.IsNordic )
					{
						set_disassociate = false;
						ImageId = 0;
						Status = EslStatus.COMMAND_COMPLETED;
					}
					else
						Status = EslStatus.DISASSOCIATED;
					if( ( WaitResponse & EslCmdFlag.Reset ) == EslCmdFlag.Reset )
					{
						WaitResponse &= ~EslCmdFlag.Reset;
						_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					}
					if( set_disassociate )
					{
						OnDisassociateEvent();
					}
					break;
				// Stores the new intervals. When images are pending, it either starts the transfer
				// through OnPollEvent or, during a transfer, restarts CmdStart so the running
				// update does not time out.
				case EslCmdId.ACTIVE_POLL_INTERVAL:
					if( cmd.Data.Length >= 2 )
					{
						int k = 0;
						Settings.ActivePollInterval = BinArray.ReadUInt16( cmd.Data, ref k );
						if( cmd.Data.Length >= 4 )
						{
							Settings.ActiveFastPollInterval = (ushort)( ( BinArray.ReadUInt16( cmd.Data, ref k ) + 9 ) / LQI_MOVING_AVG_CNT );
						}
					}
					if( ( WaitResponse & EslCmdFlag.ActivePollUpdate ) == EslCmdFlag.ActivePollUpdate )
					{
						WaitResponse &= ~EslCmdFlag.ActivePollUpdate;
						Status = EslStatus.COMMAND_COMPLETED;
						_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					}
					if( IsPending )
					{
						if( !IsBusy && !IsFirmwareBusy )
							OnPollEvent();
						else if( IsBusy )
							CmdStart = DateTime.UtcNow; // do not timeout
					}
					break;
				case EslCmdId.IMAGE_UPDATE_REQ:
					if( ( WaitResponse & EslCmdFlag.UpdateRequest ) == EslCmdFlag.UpdateRequest )
					{
						WaitResponse &= ~EslCmdFlag.UpdateRequest;
						_BaseStation.OnImageUpdateRequestEvent( this, cmd.Data );
					}
					break;
				// Acknowledges received image data, and is ignored when the base station fails the
				// 0028/0064 version check. For a queued image it starts waiting for verification,
				// and only black layers (bit 0x80 clear) raise OnImageVerifyingEvent.
				case EslCmdId.IMAGE_DATA:
					if( !( (EbsBaseStation)BaseStation ).EbsVersionCheck( "0028", "0064" ) )
						break;

					int image_index = 0;
					byte imgId = BinArray.ReadByte( cmd.Data, ref image_index );
					ushort packet_cnt = BinArray.ReadUInt16( cmd.Data, ref image_index );
					EslImage image = Images.Find( imgId );
					if( image != null && image.IsQueued )
					{
						WaitResponse |= EslCmdFlag.VerifyImage;
						if( ( imgId & 0x80 ) == 0 )
							_BaseStation.OnImageVerifyingEvent( this, cmd.Data );
					}
					if( ( imgId & 0x80 ) == 0 )
						EslNetworkController.LogMessage( this, "Image transferred (" + imgId + "): " + packet_cnt );
					else
						EslNetworkController.LogMessage( this, "Image transferred (" + ( imgId & 127 ) + "R): " + packet_cnt );
					break;
				case EslCmdId.IMAGE_CLEAR:
					WaitResponse &= ~EslCmdFlag.ClearImage;
					break;
				// Refresh finished for the image id in byte 0, and a known image is retired with
				// Dequeue. ImageId is updated for page 0 or unknown images only when the current
				// ImageId has bit 0x80 clear. A null ImageId stays null, because the lifted &
				// gives null and the comparison with 0 is false. A 4-byte reply carries the
				// temperature in byte 3.
				case EslCmdId.IMAGE_REFRESH:
					if( cmd.Data.Length == 0 )
					{
						EslNetworkController.LogException( this, "Invalid image refresh response" );
						break;
					}

					int refresh_index = 0;
					byte refreshImgId = BinArray.ReadByte( cmd.Data, ref refresh_index );
					EslImage refreshImgId_img = Images.Find( refreshImgId );
					if( refreshImgId_img != null )
						Dequeue( refreshImgId );
					if( refreshImgId_img == null || refreshImgId_img.Page == 0 )
					{
						if( ( ImageId & 0x80 ) == 0 )
							ImageId = refreshImgId;
					}
					if( cmd.Data.Length == 4 )
					{
						refresh_index += 2;
						Temperature = (sbyte)BinArray.ReadByte( cmd.Data, ref refresh_index );
					}
					// A known image or a forced refresh completes the update, and the
					// ImageForceRefresh flag is cleared in both cases.
					if( refreshImgId_img != null || ( WaitResponse & EslCmdFlag.ImageForceRefresh ) == EslCmdFlag.ImageForceRefresh )
					{
						WaitResponse &= ~EslCmdFlag.ImageForceRefresh;
						LastImage = DateTime.UtcNow;
						OnImageUpdateEvent( (byte)( refreshImgId & 0x7F ), true );
					}
					break;
				// The request has been answered, so both firmware flags are cleared.
				// FIRMWARE_INVALID_ERROR in byte 0 reports an error and leaves them cleared;
				// otherwise the transfer is marked busy and its timeout starts now.
				case EslCmdId.FIRMWARE_UPDATE_REQ_OLD:
				case EslCmdId.FIRMWARE_UPDATE_REQ:
					WaitResponse &= ~( EslCmdFlag.FirmwareUpdateBusy | EslCmdFlag.FirmwareUpdateRequest );
					if( cmd.Data.Length != 0 )
					{
						if( cmd.Data[ 0 ] == (byte)EslCmdError.FIRMWARE_INVALID_ERROR )
						{
							_BaseStation.OnEslFirmwareUpdateError( this, EslCmdError.FIRMWARE_INVALID_ERROR );
							break;
						}
					}
					WaitResponse |= EslCmdFlag.FirmwareUpdateBusy;
					CmdStart = DateTime.UtcNow;
					break;
				// Non-IsNordic labels with a 1024-byte page or external flash are reset after
				// finishing; every label is then treated as disassociated.
				case EslCmdId.FIRMWARE_UPDATE_DONE:
					_BaseStation.OnEslFirmwareUpdateCompleteEvent( this );
					if( !Variant.IsNordic && ( Variant.PageSize == 1024 || Variant.HasExternalFlash ) )
						RequestReset( EslResetType.RESET );
					OnDisassociateEvent();
					break;
				case EslCmdId.RF_TEST:
					WaitResponse &= ~EslCmdFlag.RfTransmitTest;
					byte[] data = new byte[ cmd.Data.Length ];
					cmd.Data.CopyTo( data, 0 );
					_BaseStation.OnRfTestCommand( this, data );
					break;
				// Dispatches on the error code in byte 0. Most codes fail the image update when a
				// transfer is running and are passed on as an error report otherwise. Software
				// update errors also clear HasInfo and reset the label.
				case EslCmdId.ERROR_REPORT:
					if( cmd.Data.Length == 0 )
					{
						EslNetworkController.LogException( this, "Invalid error response" );
						break;
					}

					int error_index = 0;
					byte err = BinArray.ReadByte( cmd.Data, ref error_index );
					EslCmdError eslCmdErr = EslCmdError.UNKNOWN;
					try
					{
						eslCmdErr = (EslCmdError)err;
					}
					catch( Exception )
					{
						EslNetworkController.LogException( this, "Unknown error (" + err + ")" );
						break;
					}
					switch( eslCmdErr )
					{
						case EslCmdError.SOFTWARE_UPDATE_ERROR:
							_BaseStation.OnEslFirmwareUpdateError( this, eslCmdErr );
							HasInfo = false;
							RequestReset( EslResetType.RESET );
							break;
						// During a transfer, all images are dropped before the error is reported.
						case EslCmdError.SUBPROCESSOR_ERROR:
							if( IsBusy )
							{
								Images.Clear();
								_BaseStation.OnImageUpdateError( this, (EslCmdError)err, cmd.Data );
							}
							else
							{
								_BaseStation.OnEslErrorReport( this, (EslCmdError)err, cmd.Data );
							}
							break;
						// After a flags byte that is read and ignored, the rest of the message is
						// a bitmask of completed frames. It is passed with the active image's id
						// to OnImageVerifyError.
						case EslCmdError.IMAGE_UPDATE_SYNC_ERROR:
							// notify verify response failed by sub-processor
							byte flags = BinArray.ReadByte( cmd.Data, ref error_index );
							List<byte> complete_frame_list = new List<byte>( 1 );
							while( error_index < cmd.Data.Length )
							{
								complete_frame_list.Add( BinArray.ReadByte( cmd.Data, ref error_index ) );
							}
							byte[] complete_frames = complete_frame_list.ToArray();
							if( Images.ActiveImage != null && Images.ActiveImage.ImagePacketList != null )
							{
								_BaseStation.OnImageVerifyError( this, (byte)Images.ActiveImage.Id, (EslCmdError)err, complete_frames );
							}
							else
							{
								_BaseStation.OnImageUpdateError( this, eslCmdErr, cmd.Data );
							}
							break;
						case EslCmdError.IMAGE_MISSING_FRAME_ERROR:
							// Three bytes or fewer carry no frame list, only the error.
							if( cmd.Data.Length <= 3 )
							{
								if( IsBusy )
									_BaseStation.OnImageUpdateError( this, eslCmdErr, cmd.Data );
								else
									_BaseStation.OnEslErrorReport( this, eslCmdErr, cmd.Data );
							}
							else
							{
								byte id = BinArray.ReadByte( cmd.Data, ref error_index );
								EslImage resendImg = Images.Find( id );
								if( resendImg == null )
								{
									if( IsBusy )
										_BaseStation.OnImageUpdateError( this, eslCmdErr, cmd.Data );
									else
										_BaseStation.OnEslErrorReport( this, eslCmdErr, cmd.Data );
								}
								else if( IsBusy )
								{
									// notify missing frames (bitmask in old firmware version)
									List<ushort> missing_frame_list = new List<ushort>();
									// The remainder is a list of 16-bit packet indices. An index
									// at or beyond the image's packet count raises an update error
									// and ends the list, but the indices read so far are still
									// passed to OnImageVerifyError.
									while( error_index < cmd.Data.Length )
									{
										ushort uidx = BinArray.ReadUInt16( cmd.Data, ref error_index );
										if( uidx >= resendImg.ImagePacketList.Count )
										{
											_BaseStation.OnImageUpdateError( this, eslCmdErr, cmd.Data );
											break;
										}
										missing_frame_list.Add( uidx );
									}
									_BaseStation.OnImageVerifyError( this, id, (EslCmdError)err, missing_frame_list );
								}
								else
								{
									_BaseStation.OnEslErrorReport( this, eslCmdErr, cmd.Data );
								}
							}
							break;
						case EslCmdError.IMAGE_ID_ERROR:
						case EslCmdError.IMAGE_OUT_OF_BOUNDS:
							_BaseStation.OnEslErrorReport( this, (EslCmdError)err, cmd.Data );
							break;
						case EslCmdError.IMAGE_DECOMPRESSION_ERROR:
						case EslCmdError.HARDWARE_FAILURE:
							// HARDWARE_FAILURE always fails the image update, even when no
							// transfer is running, and carries the temperature in byte 2 when
							// present.
							if( IsBusy || err == (int)EslCmdError.HARDWARE_FAILURE )
							{
								if( err == (int)EslCmdError.HARDWARE_FAILURE && cmd.Data.Length >= 3 )
								{
									error_index = 2;
									Temperature = (sbyte)BinArray.ReadByte( cmd.Data, ref error_index );
								}
								_BaseStation.OnImageUpdateError( this, (EslCmdError)err, cmd.Data );
							}
							else
							{
								_BaseStation.OnEslErrorReport( this, (EslCmdError)err, cmd.Data );
							}
							break;
					}
					break;
				case EslCmdId.STORE_IMAGE:
					break;
				// Verification finished for the image id in byte 0, with the temperature in byte 3
				// when at least four bytes arrive. An empty reply is reported as BOOTLOADER_ERROR.
				case EslCmdId.VERIFY_IMAGE:
					if( cmd.Data.Length == 0 )
					{
						EslNetworkController.LogException( this, "Invalid Image Update Complete" );
						if( IsBusy )
						{
							_BaseStation.OnImageUpdateError( this, EslCmdError.BOOTLOADER_ERROR, cmd.Data );
						}
						else
						{
							_BaseStation.OnEslErrorReport( this, EslCmdError.BOOTLOADER_ERROR, cmd.Data );
						}
						break;
					}
					int verify_index = 0;
					byte verifyImgId = BinArray.ReadByte( cmd.Data, ref verify_index );
					if( cmd.Data.Length >= 4 )
					{
						verify_index += 2;
						Temperature = (sbyte)BinArray.ReadByte( cmd.Data, ref verify_index );
					}

					EslImage verifyImg = Images.Find( verifyImgId );
					if( verifyImg != null )
					{
						WaitResponse &= ~EslCmdFlag.VerifyImage;
						Dequeue( (byte)verifyImg.Id );
						// A black layer that asks for a refresh is put back into the queued and
						// released state, and a refresh is requested for it. The IMAGE_REFRESH
						// reply then completes the update, so this case stops here.
						if( ( verifyImgId & 0x80 ) == 0 )
						{
							EslNetworkController.LogMessage( this, "Image verified (" + verifyImgId + ")" );
							if( verifyImg.DoRefresh )
							{
								verifyImg.IsQueued = true;
								verifyImg.IsReleased = true;
								RequestImageRefresh( false, verifyImgId, 0 );
								break;
							}
							if( verifyImg.Page == 0 )
								ImageId = verifyImgId;
						}
						else
						{
							EslNetworkController.LogMessage( this, "Image verified (" + ( verifyImgId & 127 ) + "R)" );
						}
					}
					else
					{
						// An id missing from the list is still recorded as shown when it is a
						// black layer, and is reported as an update that is not done.
						if( ( verifyImgId & 0x80 ) == 0 )
							ImageId = verifyImgId;

						EslNetworkController.LogMessage( this, "Unexpected Image Update Complete (" + ( verifyImgId & 127 ) + ( ( verifyImgId & 0x80 ) != 0 ? "R" : "" ) + ")" );
						OnImageUpdateEvent( (byte)( verifyImgId & 0x7F ), false );
						break;
					}
					// When no image is left pending, the whole update is reported done. Otherwise
					// a black layer reports progress and the next image is sent.
					if( !IsPending )
					{
						LastImage = DateTime.UtcNow;
						OnImageUpdateEvent( (byte)( verifyImgId & 0x7F ), true );
					}
					else
					{
						if( ( verifyImgId & 0x80 ) == 0 )
							OnImageUpdateEvent( verifyImgId, false );
						SendAllImageData();
					}
					break;
				// Combined verify and refresh, with the same empty-reply and temperature handling
				// as VERIFY_IMAGE. ImageId takes the reported id at once, whatever its layer.
				// Unknown ids other than 0 are reported as not done.
				case EslCmdId.VERIFY_N_REFRESH:
					if( cmd.Data.Length == 0 )
					{
						EslNetworkController.LogException( this, "Invalid Image Update Complete" );
						if( IsBusy )
						{
							_BaseStation.OnImageUpdateError( this, EslCmdError.BOOTLOADER_ERROR, cmd.Data );
						}
						else
						{
							_BaseStation.OnEslErrorReport( this, EslCmdError.BOOTLOADER_ERROR, cmd.Data );
						}
						break;
					}
					int refreshing_index = 0;
					byte refreshingImgId = BinArray.ReadByte( cmd.Data, ref refreshing_index );
					if( cmd.Data.Length >= 4 )
					{
						refreshing_index += 2;
						Temperature = (sbyte)BinArray.ReadByte( cmd.Data, ref refreshing_index );
					}

					EslImage refreshing_img = Images.Find( refreshingImgId );
					ImageId = refreshingImgId;
					if( refreshing_img != null )
					{
						Dequeue( refreshingImgId );
						LastImage = DateTime.UtcNow;
						if( !IsPending )
						{
							OnImageUpdateEvent( refreshingImgId, true );
						}
						else
						{
							OnImageUpdateEvent( refreshingImgId, false );
							SendAllImageData();
						}
					}
					else
					{
						if( refreshingImgId != 0 )
						{
							EslNetworkController.LogMessage( this, "Unexpected Image Update Complete (" + refreshingImgId + ")" );
							OnImageUpdateEvent( (byte)( refreshingImgId & 0x7F ), false );
						}
					}
					LastImage = DateTime.UtcNow;
					break;
				case EslCmdId.ADDR_CHANGE:
					if( ( WaitResponse & EslCmdFlag.RequestAddressChange ) == EslCmdFlag.RequestAddressChange )
					{
						WaitResponse &= ~EslCmdFlag.RequestAddressChange;
						Status = cmd.Data.Length == 8 ? EslStatus.ADDRESS_CHANGED : EslStatus.COMMAND_FAILURE;
						_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					}
					OnDisassociateEvent();
					break;
				case EslCmdId.REACTIVATE_EVENT:
					_BaseStation.OnReactivateEvent( this );
					break;
				// Needs six bytes. Byte 1 holds the event in the high nibble and ack/nak in the
				// low nibble (0x21 gives event 2, ack 1); bytes 2 to 5 hold a big-endian sequence
				// number. A repeat of the last sequence number within 300 ms is dropped, and later
				// repeats are forwarded without restarting the input timer. A new event restarts
				// the two-second window that holds back image data.
				case EslCmdId.INPUT_EVENT:
					if( ( cmd.Data?.Length ?? 0 ) >= 6 )
					{
						byte evt = (byte)( cmd.Data[ 1 ] >> 4 );
						byte ackNak = (byte)( cmd.Data[ 1 ] & 0x0F );
						uint seqNr = (uint)cmd.Data[ 2 ] << 24 | (uint)cmd.Data[ 3 ] << 16 | (uint)cmd.Data[ 4 ] << 8 | cmd.Data[ 5 ];
						bool isNewEvent = !has_input_event || seqNr != last_input_seq_nr;
						if( !isNewEvent )
						{
							if( LastInputAge.TotalMilliseconds < 300 )
								break;
						}
						EslNetworkController.LogMessage( this, $"Input event: {evt} {ackNak} {seqNr.ToString( "X08" )} {last_input_seq_nr.ToString( "X08" )}" );
						if( isNewEvent )
						{
							last_input_seq_nr = seqNr;
							last_input_time = DateTime.UtcNow;
							has_input_event = true;
						}
						_BaseStation.OnInputEvent( this, cmd.Data );
					}
					break;
				case EslCmdId.INPUT_EVENT_ENCRYPTED:
					_BaseStation.OnEncryptedInputEvent( this, cmd.Data );
					break;
				// Bytes 4 and 5 hold a value whose tenth becomes ActivePollInterval; 300 gives 30.
				// Shorter replies still reach OnSyncResponseEvent, which ignores those below four
				// bytes.
				case EslCmdId.SYNC_REQUEST_CMD:
					if( cmd.Data.Length >= 6 )
					{
						int sync_index = 4;
						Settings.ActivePollInterval = (ushort)( BinArray.ReadUInt16( cmd.Data, ref sync_index ) / LQI_MOVING_AVG_CNT );
					}
					OnSyncResponseEvent( this, cmd.Data );
					_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					break;
				// An acknowledgement completes the tracked peripheral command only when its byte 0
				// equals byte 0 of the command sent. On a mismatch, the break inside the lock
				// leaves the switch, so the command stays pending for retry and no event is
				// raised.
				case EslCmdId.LED_CONTROL_CMD:
				case EslCmdId.SOUND_CONTROL_CMD:
				case EslCmdId.VIBRATE_CONTROL_CMD:
				case EslCmdId.MIDI_SOUND_CMD:
				case EslCmdId.NFC_WRITE_CMD:
				case EslCmdId.NFC_SETTINGS_CMD:
					if( PeripheralCmds.ContainsKey( (EslCmdId)cmd.CmdId ) && cmd.Data.Length != 0 )
					{
						lock( PeripheralCmds )
						{
							var sndData = PeripheralCmds[ (EslCmdId)cmd.CmdId ].Data;
							if( sndData.Length < 1 || cmd.Data[ 0 ] != sndData[ 0 ] )
							{
								break;
							}
							Statusses.CommandStatus[ (EslCmdType)cmd.CmdId ] = EslStatus.COMMAND_COMPLETED;
							PeripheralCmds.Remove( (EslCmdId)cmd.CmdId );
						}
						_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					}
					break;
				case EslCmdId.PURGE_CMD:
					_BaseStation.OnEslCommandCompleteEvent( this, (EslCmdId)cmd.CmdId, cmd.Data );
					break;
			}
		}
		/// <summary>
		/// When a synchronised update time lies ahead, schedules the label for it before forwarding
		/// the event. The sequence number restarts at 1, the controller's time is adopted if this
		/// label's own time has passed, and the delay sent is the time left minus 4 s, in 100 ms
		/// units. With 60 s left the delay is 56 s, sent as 560.
		/// </summary>
		private void OnImageUpdateEvent( byte ImgId, bool done )
		{
			Synchronised = false;
			if( SynchronisedImageUpdateTime > DateTime.Now || EslNetworkController.SynchronisedImageUpdateTime > DateTime.Now )
			{
				SyncSeqNR = 1;
				if( SynchronisedImageUpdateTime <= DateTime.Now )
					SynchronisedImageUpdateTime = EslNetworkController.SynchronisedImageUpdateTime;

				TimeSpan d = SynchronisedImageUpdateTime - DateTime.Now - TimeSpan.FromSeconds( 4 );
				RequestSynchronizedImageUpdate( (byte)ImageId, SyncSeqNR, (ushort)( d.TotalMilliseconds / 100.0 ) );

				EslNetworkController.LogMessage( this, "Syncing(" + ( ImgId ) + ", " + ( SyncSeqNR ) + "): " + ( 0 ) + ",- , " + ( 0 ) + ", " + ( (int)d.TotalMilliseconds ) + "" );
			}

			_BaseStation.OnImageUpdateEvent( this, ImgId, done );
		}
		#endregion
		#region [ Network Controller ]
		/// <summary>
		/// Requeues every outstanding peripheral command once a poll has arrived at least a second
		/// after CmdStart. PollsReceived is set to RETRY_AFTER_X_POLL_INTERVALS, so the next poll
		/// makes it 5: neither the exact-4 retry in OnPollEvent nor the below-4 check in
		/// CheckCommandTimeouts fires again, and the next timeout gives up. CmdStart moves forward
		/// by two poll intervals, or by 120 s before any INFO, to postpone that timeout.
		/// </summary>
		internal void ResendPeripheralCmds()
		{
			if( PeripheralCmds.Count == 0 || LastPoll - CmdStart < TimeSpan.FromSeconds( 1 ) )
				return;

			PollsReceived = RETRY_AFTER_X_POLL_INTERVALS;
			foreach( EslCmd cmd in PeripheralCmds.Values )
			{
				EslNetworkController.LogMessage( this, $"Retry command: {cmd.CmdId} ({cmd.Data[ 0 ]:X02})" );
				_BaseStation.EnqueueCmd( cmd );
			}
			CmdStart += TimeSpan.FromSeconds( HasInfo ? ActivePollInterval * 2 : 120 );
		}

		/// <summary>
		/// Steps the clock alignment for a synchronised image update. Byte 1 holds a sequence
		/// number in its low six bits and a state in its top two; bytes 2-3, 4-5 and 6-7 hold
		/// ebs_rssi, esl_rssi and esl_ack_time, the last two used as 100 ms units. Runs only when
		/// StartImageUpdate set SynchronizedImageUpdate; exceptions are logged and dropped.
		/// </summary>
		private void OnSyncResponseEvent( RfEslLabel Esl, byte[] data )
		{
			try
			{
				if( data != null && data.Length >= 4 )
				{
					if( SynchronizedImageUpdate )
					{
						EbsBaseStation ebs = (EbsBaseStation)Esl.BaseStation;

						int ebs_rssi = ( data[ 2 ] << 8 ) | data[ 3 ];
						// A zero ebs_rssi whose sequence number is already recorded marks a
						// repeated reply, which is ignored.
						if( ebs_rssi == 0 )
						{
							if( Esl.SyncSeqNR == (byte)( ( data[ 1 ] & 0x3F ) + 1 ) )
								return;
						}
						// The next sequence number is the reported one without its state bits,
						// plus one; 0x45 gives 6.
						Esl.SyncSeqNR = (byte)( ( data[ 1 ] & 0x3F ) + 1 );

						int esl_rssi = 0;
						int esl_ack_time = 0;

						if( data.Length >= 8 )
						{
							esl_rssi = ( data[ 4 ] << 8 ) | data[ 5 ];
							esl_ack_time = ( data[ 6 ] << 8 ) | data[ 7 ];
						}

						// Both top bits set means the label confirms synchronisation, and nothing
						// more is sent.
						if( ( data[ 1 ] & 0xC0 ) == 0xC0 )
						{
							EslNetworkController.LogMessage( this, "Synchronisation done(" + ( (byte)Esl.ImageId ) + ", " + ( Esl.SyncSeqNR ) + "): " + ( ebs_rssi ) + ", " + ( esl_rssi ) + ", " + ( esl_ack_time ) + "" );
							Esl.Synchronised = true;
							return;
						}
						// Time left until the synchronised update. Each follow-up request
						// subtracts esl_rssi × 100 ms from it and is sent only while time remains.
						TimeSpan timeTo = SynchronisedImageUpdateTime - DateTime.Now;

						Esl.Synchronised = false;
						// Top bit clear means a sync attempt, answered with the next sequence
						// number.
						if( ( data[ 1 ] & 0x80 ) == 0 )
						{
							// sync attempt
							if( timeTo - TimeSpan.FromMilliseconds( esl_rssi * 100 ) > TimeSpan.FromSeconds( 0 ) )
							{
								timeTo -= TimeSpan.FromMilliseconds( esl_rssi * 100 );
								Esl.RequestSynchronizedImageUpdate( (byte)Esl.ImageId, Esl.SyncSeqNR, (ushort)( timeTo.TotalMilliseconds / 100.0 ) );

								EslNetworkController.LogMessage( this, "Syncing(" + ( (byte)Esl.ImageId ) + ", " + ( Esl.SyncSeqNR ) + "): " + ( ebs_rssi ) + ", " + ( esl_rssi ) + ", " + ( esl_ack_time ) + ", " + ( (int)timeTo.TotalMilliseconds ) + "" );
							}
						}
						else if( ( timeTo - TimeSpan.FromMilliseconds( esl_ack_time * 100 ) < TimeSpan.FromMilliseconds( -500 ) )
							 || ( timeTo - TimeSpan.FromMilliseconds( esl_ack_time * 100 ) > TimeSpan.FromMilliseconds( 500 ) ) )
						{
							// sync but not accurate enough (delayed response )
							if( timeTo - TimeSpan.FromMilliseconds( esl_rssi * 100 ) > TimeSpan.FromSeconds( 0 ) )
							{
								// Acknowledged, but more than 500 ms off target once esl_ack_time
								// × 100 ms is taken off: re-syncs with bit 0x80 set in the
								// sequence byte.
								timeTo -= TimeSpan.FromMilliseconds( esl_rssi * 100 );
								Esl.RequestSynchronizedImageUpdate( (byte)Esl.ImageId, (byte)( Esl.SyncSeqNR | 0x80 ), (ushort)( timeTo.TotalMilliseconds / 100.0 ) );

								EslNetworkController.LogMessage( this, "Re-Sync(" + ( (byte)Esl.ImageId ) + ", " + ( Esl.SyncSeqNR ) + "): " + ( ebs_rssi ) + ", " + ( esl_rssi ) + ", " + ( esl_ack_time ) + ", " + ( (int)timeTo.TotalMilliseconds ) + "" );
							}
						}
						else
						{
							// successful sync
							if( timeTo - TimeSpan.FromMilliseconds( esl_rssi * 100 ) > TimeSpan.FromSeconds( 0 ) )
							{
								// Within ±500 ms: sends a final request with both top bits set and
								// marks the label synchronised.
								timeTo -= TimeSpan.FromMilliseconds( esl_rssi * 100 );
								EslNetworkController.LogMessage( this, "Synchronised(" + ( (byte)Esl.ImageId ) + ", " + ( Esl.SyncSeqNR ) + "): " + ( ebs_rssi ) + ", " + ( esl_rssi ) + ", " + ( esl_ack_time ) + ", " + ( (int)timeTo.TotalMilliseconds ) + "" );
								Esl.RequestSynchronizedImageUpdate( (byte)Esl.ImageId, (byte)( Esl.SyncSeqNR | 0xC0 ), (ushort)( timeTo.TotalMilliseconds / 100.0 ) );
								Esl.Synchronised = true;
							}
						}
					}
				}
			}
			catch( Exception ex )
			{
				EslNetworkController.LogMessage( this, "Synchronisation error: " + ex.Message );
			}
		}

		#endregion
		#region [ Public Properties / Methods ]
		/// <summary>
		/// Builds a semicolon-separated line of MAC, last poll, average LQI, RX LQI, battery
		/// voltage with two decimals, image id and boot counter; missing values leave empty fields.
		/// </summary>
		public override string ToString()
		{
			StringBuilder s = new StringBuilder( 500 );
			s.AppendFormat( "{0};{1};{2};{3};{4};{5};{6}",
				_MAC.ToString(),
				Statusses.LastPoll.ToString(),
				lqi.HasValue ? lqi.ToString() : "",
				lqi_rx.HasValue ? lqi_rx.ToString() : "",
				Statusses.BatteryVoltage != null ? string.Format( "{0:f2}", Statusses.BatteryVoltage ) : "",
				Statusses.ImageId != null ? Statusses.ImageId.ToString() : "",
				Statusses.BootCounter != null ? Statusses.BootCounter.ToString() : "" );
			return s.ToString();
		}

		/// <summary>
		/// States in which the label is no longer associated.
		/// </summary>
		public bool IsDisassociated =>
			Status == EslStatus.DISASSOCIATED ||
			Status == EslStatus.DEACTIVATED ||
			Status == EslStatus.ADDRESS_CHANGED ||
			Status == EslStatus.REACTIVATED;

		/// <summary>
		/// Marks the label POLL_TIMEOUT and returns true once it has been silent for more than 30 s
		/// and for more than PollTimeout × ActivePollInterval seconds; 5 × 30 gives 150 s. Returns
		/// false when already timed out, during an image or firmware transfer, when either setting
		/// is missing or 0, and after more than 15 minutes of silence.
		/// </summary>
		public bool CheckPollTimeout()
		{
			if( Status == EslStatus.POLL_TIMEOUT )
				return false;
			if( IsBusy || IsFirmwareBusy )
				return false;
			bool isLongTimeout = DateTime.UtcNow - LastPoll > TimeSpan.FromMinutes( 15 );
			bool isTimedout = !isLongTimeout &&
				( DateTime.UtcNow - LastPoll > TimeSpan.FromSeconds( 30 ) && PollTimeout != null && ActivePollInterval != 0 && ( DateTime.UtcNow - LastPoll ) > TimeSpan.FromSeconds( PollTimeout.Value * ActivePollInterval ) );
			if( isTimedout )
			{
				Status = EslStatus.POLL_TIMEOUT;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decides whether outstanding work has run too long, measured from CmdStart. The limit is
		/// 15 minutes in every case. Firmware: 12 minutes and PollTimeout × interval (defaults 10
		/// and 20 s). No poll settings: 5 minutes. Image verify: 2 minutes. Image transfer:
		/// max(PollTimeout × interval, 30) s plus one interval per 30 packets. Other commands: 30 s
		/// and PollTimeout × interval. On timeout it fails the image or firmware update, resends
		/// peripheral commands, or clears all waits, then returns true.
		/// </summary>
		public bool CheckCommandTimeouts()
		{
			EbsBaseStation ebs = (EbsBaseStation)BaseStation;
			bool isTimedout = false;

			if( IsBusy || IsFirmwareBusy || WaitResponse != 0 )
			{
				if( DateTime.UtcNow - CmdStart > TimeSpan.FromMinutes( 15 ) )
					isTimedout = true;
				else if( IsFirmwareBusy )
				{
					if( DateTime.UtcNow - CmdStart > TimeSpan.FromMinutes( 12 ) && ( DateTime.UtcNow - CmdStart ) > TimeSpan.FromSeconds( ( PollTimeout ?? 10 ) * ( ActivePollInterval != 0 ? ActivePollInterval : 20 ) ) )
						isTimedout = true;
				}
				else if( PollTimeout == null || ActivePollInterval == 0 )
				{
					if( DateTime.UtcNow - CmdStart > TimeSpan.FromMinutes( 5 ) )
						isTimedout = true;
				}
				else if( IsBusy )
				{
					if( ( WaitResponse & EslCmdFlag.VerifyImage ) != 0 )
					{
						if( DateTime.UtcNow - CmdStart > TimeSpan.FromMinutes( 2 ) )
							isTimedout = true;
					}
					else
					{
						double estimated_time = Math.Max( PollTimeout.Value * ActivePollInterval, 30 );
						try
						{
							EslImage img = Images.ActiveImage;
							if( img?.ImagePacketList != null )
							{
								// PollTimeout 4 with a 15 s interval gives 60 s, and 90 packets
								// add 90 / 30 × 15 = 45 s, for 105 s in all.
								estimated_time += ( img.ImagePacketList.Count / 30f ) * ActivePollInterval;
							}
						}
						catch
						{
						}
						if( DateTime.UtcNow - CmdStart > TimeSpan.FromSeconds( estimated_time ) )
							isTimedout = true;
					}
				}
				else
				{
					if( DateTime.UtcNow - CmdStart > TimeSpan.FromSeconds( 30 ) &&
						( DateTime.UtcNow - CmdStart ) > TimeSpan.FromSeconds( PollTimeout.Value * ActivePollInterval ) )
						isTimedout = true;
				}
			}
			if( !isTimedout )
				return false;
			if( IsBusy )
			{
				EslImage img = Images.ActiveImage;
				Status = EslStatus.COMMAND_TIMEOUT;
				ebs.OnImageUpdateError( this, EslCmdError.TIMEOUT_ERROR, img != null?new byte[] { 0, (byte)img.Id } : null );
			}
			else if( IsFirmwareBusy )
			{
				ebs.OnEslFirmwareUpdateError( this, EslCmdError.TIMEOUT_ERROR );
				ebs.Purge( this );
			}
			else if( ( WaitResponse & EslCmdFlag.PeripheralCmd ) != 0 && PollsReceived < RETRY_AFTER_X_POLL_INTERVALS )
			{
				// Peripheral commands are resent, instead of abandoned, while PollsReceived is
				// below RETRY_AFTER_X_POLL_INTERVALS.
				ResendPeripheralCmds();
			}
			else
			{
				// Setting None also marks every peripheral command COMMAND_TIMEOUT through the
				// WaitResponse setter.
				WaitResponse = EslCmdFlag.None;
				ebs.OnCommandTimeout( this );
			}

			return true;
		}

		/// <summary>
		/// Runs after the base station is told of a poll. Called for polls and INFO replies from a
		/// label that is not associated, and from the ACTIVE_POLL_INTERVAL reply. In order of
		/// priority, it starts a marked firmware update (or reports a variant mismatch), watches a
		/// running firmware request, requests a transfer for pending images or retries their
		/// verification, or retries peripheral commands on the fourth poll.
		/// </summary>
		internal void OnPollEvent()
		{
			_BaseStation.OnPollEvent( this );

			// A null count stays null here, because lifted addition with null gives null.
			PollsReceived = PollsReceived + 1;

			if( IsFirmwareDirty && !IsFirmwareBusy && !_BaseStation.FirmwareUploadInProgress )
			{
				if( FirmwareUpdateVariantCheck() )
				{
					_BaseStation.FirmwareUpdateRequest( this );
				}
				else
				{
					_BaseStation.OnEslFirmwareUpdateError( this, EslCmdError.IMAGE_CONTENT_ERROR );
				}
			}
			else if( IsFirmwareBusy && _BaseStation.HasFirmwareLoaded )
			{
				if( !FirmwareUpdateVariantCheck() )
				{
					_BaseStation.OnEslFirmwareUpdateError( this, EslCmdError.IMAGE_CONTENT_ERROR );
					Purge();
				}
				// IsNordic labels resend the firmware request once at the fourth poll; after eight
				// polls they fail the update, purge and reset the label.
				if( Variant.IsNordic )
				{
					if( PollsReceived == RETRY_AFTER_X_POLL_INTERVALS && ( WaitResponse & EslCmdFlag.FirmwareUpdateRequest ) != 0 )
					{
						WaitResponse &= ~EslCmdFlag.FirmwareUpdateRequest;
						EslNetworkController.LogMessage( this, "Retry on Firmware update request" );
						_BaseStation.FirmwareUpdateRequest( this );
					}
					else if( PollsReceived >= RETRY_AFTER_X_POLL_INTERVALS * 2 )
					{
						_BaseStation.OnEslFirmwareUpdateError( this, EslCmdError.TIMEOUT_ERROR );
						_BaseStation.Purge( this );
						RequestReset( EslResetType.RESET );
					}
				}
			}
			else if( IsPending )
			{
				if( !IsBusy )
				{
					if( !IsFirmwareBusy && !PostponeImageDataQueue )
					{
						_BaseStation.ImageUpdateRequest( this );
					}
				}
				else
				{
					bool waiting = ( WaitResponse & EslCmdFlag.VerifyImage ) != 0;
					// Verification is retried when a verify wait is outstanding, or on polls 4, 8
					// and 12 counted from the last reset of PollsReceived.
					bool active = PollsReceived != 0 && ( PollsReceived % RETRY_AFTER_X_POLL_INTERVALS ) == 0 && PollsReceived <= RETRY_AFTER_X_POLL_INTERVALS * MAX_RETRIES_AFTER_X_POLLS;
					if( waiting || active )
					{
						EslImage img = Images.ActiveImage;
						WaitResponse &= ~EslCmdFlag.VerifyImage;
						if( img != null && img.ImagePacketList != null )
						{
							EslNetworkController.LogMessage( this, "Retry Verify on image(" + ( img.Id & 127 ) + ( ( img.Id & 128 ) != 0 ? "R" : "" ) );
							RequestImageVerifyAction( img );
						}
					}
				}
			}
			else
			{
				if( ( WaitResponse & EslCmdFlag.PeripheralCmd ) != 0 && PollsReceived == RETRY_AFTER_X_POLL_INTERVALS )
				{
					ResendPeripheralCmds();
				}
			}
		}

		/// <summary>
		/// Marks the label associated and restarts the poll count before telling the base station.
		/// </summary>
		internal void OnAssociateEvent()
		{
			Status = EslStatus.ASSOCIATED;
			PollsReceived = 0;
			_BaseStation.OnAssociateEvent( this );
		}

		/// <summary>
		/// Fails whatever was in progress (firmware marked dirty, an image transfer) and every
		/// peripheral command. Then marks the label DISASSOCIATED unless it is DEACTIVATED,
		/// ADDRESS_CHANGED or REACTIVATED, so those more specific states survive. Exceptions are
		/// written to the trace and not rethrown.
		/// </summary>
		internal void OnDisassociateEvent()
		{
			try
			{
				if( IsFirmwareDirty )
				{
					_BaseStation.OnEslFirmwareUpdateError( this, EslCmdError.SOFTWARE_UPDATE_ERROR );
				}

				if( IsBusy )
				{
					EslImage img = Images.ActiveImage;
					_BaseStation.OnImageUpdateError( this, EslCmdError.TIMEOUT_ERROR, img != null?new byte[] { 0, (byte)img.Id } : null );
				}

				lock( PeripheralCmds )
				{
					foreach( EslCmdId key in PeripheralCmds.Keys )
					{
						Statusses.CommandStatus[ (EslCmdType)key ] = EslStatus.DISASSOCIATED;
					}
					PeripheralCmds.Clear();
				}

				if( Status != EslStatus.DEACTIVATED && Status != EslStatus.ADDRESS_CHANGED && Status != EslStatus.REACTIVATED )
					Status = EslStatus.DISASSOCIATED;
				_BaseStation.OnDisassociateEvent( this );
			}
			catch( Exception ex )
			{
				Trace.WriteLine( "OnDisassociateEvent: " + ex.Message );
			}
		}
		#endregion
		#region [ Private Methods ]
		/// <summary>
		/// Every outgoing command passes through here. CmdStart restarts the timeout clock, and the
		/// wait flag is ORed in before the command is queued, so a reply handled after queueing
		/// finds the flag set. Requires a base station.
		/// </summary>
		internal void SendCommandToEbs( EslCmd cmd, EslCmdFlag eslCmdFlag = EslCmdFlag.None )
		{
			CmdStart = DateTime.UtcNow;
			WaitResponse |= eslCmdFlag;
			_BaseStation.EnqueueCmd( cmd );
		}

		#endregion
		#region [ Fields ]
		/// <summary>
		/// VARIANT_MASK keeps the display letter bits of the DISPLAY_VARIANT byte; FEATURE_MASK
		/// keeps the three feature bits that are matched against the constants below.
		/// </summary>
		public const byte VARIANT_MASK = 0x1F;
		public const byte FEATURE_MASK = 0xE0;

		private const byte BLACK_TYPE = 0x40;
		private const byte RED_TYPE = 0x60;
		private const byte RED_YELLOW_TYPE = 0xC0;
		private const byte BLACK_N_POWER = 0x00;
		private const byte BLACK_N_POWER_N_NFC = 0xE0;
		private const byte RED_N_POWER = 0x20;
		private const byte RED_N_POWER_N_NFC = 0xA0;
		private const byte RED_N_NFC = 0x80;

		// Baseline duty cycle
		private const double baselineDutyCycle = 2;
		// Baseline brightness (when RGB sum is equal to 255, and dutyCycle = 2%, target brightness = 100)
		private const double baselineBrightness = 100;
		private const int maxRGBValue = 255;

		private EbsBaseStation _BaseStation;
		private MAC_Address _MAC;
		[NonSerialized]
		private DateTime _CmdStart;
		private EslCmdFlag _WaitResponse;

		/// <summary>
		/// Selects the firmware request command id and the version limits; only the address-based
		/// constructor sets it.
		/// </summary>
		private bool _HasExt32kHz = false;
		/// <summary>
		/// Rolling histories of up to LQI_MOVING_AVG_CNT readings. Each is locked on itself and, in
		/// UpdateLqi, UpdateLqiRx and the getters, also accessed under rwLock.
		/// </summary>
		private List<byte> _lqi_list = new List<byte>();
		private List<byte> _lqi_rx_list = new List<byte>();

		private bool _IsFirmwareDirty = false;
		private byte?  _WhiteListedCount = null;
		private ushort? _WhiteListCrc = null;
		/// <summary>
		/// Set when the label confirms synchronisation in OnSyncResponseEvent, and cleared whenever
		/// a new update or image event starts.
		/// </summary>
		internal bool Synchronised = false;
		internal byte SyncSeqNR = 0;

		/// <summary>
		/// Starts at the current time, so no synchronised update is in effect until this is moved
		/// into the future.
		/// </summary>
		internal DateTime SynchronisedImageUpdateTime = DateTime.Now;
		internal bool SynchronizedImageUpdate = false;
		internal ImageList Images = new ImageList();
		internal EslSettings Settings = new EslSettings();
		internal EslStatusses Statusses = new EslStatusses();
		/// <summary>
		/// At most one outstanding command per peripheral command id; see
		/// AddToPendingPeripheralCmds.
		/// </summary>
		internal Dictionary<EslCmdId, EslCmd> PeripheralCmds = new Dictionary<EslCmdId, EslCmd>();
		/// <summary>
		/// Per-kind id counters written into byte 0 of their commands; each wraps from 255 to 1.
		/// </summary>
		internal byte SoundId = 0;
		internal byte NfcId = 0;
		internal byte NfcSettingsId = 0;
		internal byte LedId = 0;
		internal byte SecId = 0;
		/// <summary>
		/// Hold the last input event's sequence number and arrival time, used to drop duplicate
		/// events and for the window that holds back image data.
		/// </summary>
		private uint last_input_seq_nr = 0;
		private DateTime last_input_time = DateTime.UtcNow;
		private bool has_input_event = false;
		private ReaderWriterLock rwLock = new ReaderWriterLock();
		private MemoryStream stream = new MemoryStream();
		#endregion
		#region [ IDisposable ]
		public void Dispose()
		{
		}
		#endregion
	}
}
