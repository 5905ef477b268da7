/*
 * Decodes one debug telemetry block into named readings and a list of trace lines. Initialise
 * copies the byte array into a BitStream and, only when the first byte is 0xff, reads fixed-width
 * fields in wire order into the properties. It then treats every remaining byte as trace text and
 * splits that text into TraceLine entries. The private helpers each read a fixed number of bits
 * from the shared stream and move it forward, so the order of calls in Initialise is the frame
 * layout. Until a block with the 0xff header is decoded, every reading holds the raw zero the
 * constructor gives it.
 */
using System;
using System.Collections.Generic;
using BKSystem.IO;
using static Dashboard.Telemetry;

namespace Dashboard
{
	/// <summary>
	/// Holds each reading as a TelemetryValue. The antenna and Auto flags use
	/// BoolOnOffTelemetryValue, which shows On or Off, and every other reading uses
	/// RawTelemetryValue, which shows the number unchanged.
	/// </summary>
	public class FitterDebug
	{
		/// <summary>
		/// Returns lineList itself rather than a copy, so a caller holding it sees lines added by
		/// later Initialise calls. The empty setter discards whatever is assigned, so Initialise is
		/// the only way lines get in.
		/// </summary>
		public List<TraceLine> TraceLines { get { return lineList; } set { } }
		/// <summary>
		/// Filled only by Initialise and never cleared. Decoding two blocks into one instance
		/// leaves the first block's trace lines followed by the second block's.
		/// </summary>
		List<TraceLine> lineList = new List<TraceLine>();

		#region Attributes
		/// <summary>
		/// Initialise replaces these objects with new ones instead of changing them, so a caller
		/// that kept an earlier reference keeps the earlier value.
		/// </summary>
		public TelemetryValue DtmfRejectedToneCount { get; set; }
		public TelemetryValue DeployCount0 { get; set; }
		public TelemetryValue DeployCount1 { get; set; }
		public TelemetryValue DeployCount2 { get; set; }
		public TelemetryValue StateCycle { get; set; }
		public TelemetryValue StateDeviceCycle { get; set; }
		public TelemetryValue StateSequence { get; set; }
		public TelemetryValue StateDeviceError { get; set; }
		public TelemetryValue StateDeviceEnable { get; set; }
		public TelemetryValue StateCksum { get; set; }
		public TelemetryValue EclipseThresholdCurrent { get; set; }
		public TelemetryValue EclipseThresholdVolts { get; set; }
		public TelemetryValue EclipseHysteresisCurrent { get; set; }
		public TelemetryValue EclipseHysteresisVolts { get; set; }
		public TelemetryValue EclipsePanelEnableCurrent { get; set; }
		public TelemetryValue EclipsePanelEnableVolts { get; set; }
		public TelemetryValue EclipseMinNewModeDuration { get; set; }
		public TelemetryValue EclipseNewModeDuration { get; set; }
		public TelemetryValue EclipseActiveCountRxonly { get; set; }
		public TelemetryValue EclipseActiveCountAmateur { get; set; }
		public TelemetryValue EclipseActiveCountRxonlyRemaining { get; set; }
		public TelemetryValue EclipseActiveCountAmateurRemaining { get; set; }
		public TelemetryValue EclipseModulationDivider { get; set; }
		public TelemetryValue EclipseCksum { get; set; }
		public TelemetryValue SafeEpsTemp0 { get; set; }
		public TelemetryValue SafeEpsTemp1 { get; set; }
		public TelemetryValue SafeEpsTemp2 { get; set; }
		public TelemetryValue SafeEpsTemp3 { get; set; }
		public TelemetryValue SafeEpsTemp4 { get; set; }
		public TelemetryValue SafeThresholdVolts0 { get; set; }
		public TelemetryValue SafeThresholdVolts1 { get; set; }
		public TelemetryValue SafeThresholdVolts2 { get; set; }
		public TelemetryValue SafeThresholdVolts3 { get; set; }
		public TelemetryValue SafeThresholdVolts4 { get; set; }
		public TelemetryValue SafeHysteresis { get; set; }
		public TelemetryValue SafeMinModeDuration { get; set; }
		public TelemetryValue SafeCurrentModeDuration { get; set; }
		public TelemetryValue SafeCksum { get; set; }
		public TelemetryValue AntsARM { get; set; }
		public TelemetryValue AntsA4B { get; set; }
		public TelemetryValue AntsA4T { get; set; }
		public TelemetryValue AntsA4S { get; set; }
		public TelemetryValue AntsA3B { get; set; }
		public TelemetryValue AntsA3T { get; set; }
		public TelemetryValue AntsA3S { get; set; }
		public TelemetryValue AntsIGN { get; set; }
		public TelemetryValue AntsA2B { get; set; }
		public TelemetryValue AntsA2T { get; set; }
		public TelemetryValue AntsA2S { get; set; }
		public TelemetryValue AntsA1B { get; set; }
		public TelemetryValue AntsA1T { get; set; }
		public TelemetryValue AntsA1S { get; set; }
		public TelemetryValue BurnSideA0 { get; set; }
		public TelemetryValue BurnSideA1 { get; set; }
		public TelemetryValue BurnSideA2 { get; set; }
		public TelemetryValue BurnSideA3 { get; set; }
		public TelemetryValue BurnSideB0 { get; set; }
		public TelemetryValue BurnSideB1 { get; set; }
		public TelemetryValue BurnSideB2 { get; set; }
		public TelemetryValue BurnSideB3 { get; set; }
		public TelemetryValue BurnCksum { get; set; }
		public TelemetryValue AutoBootloadFittermsgs { get; set; }
		public TelemetryValue AutoErrorDevice { get; set; }
		public TelemetryValue AutoAntsPowerCycle { get; set; }
		public TelemetryValue AutoEnableFitterUpload { get; set; }
		public TelemetryValue AutoEclipseSwitch { get; set; }
		public TelemetryValue AutoEclipseForce { get; set; }
		public TelemetryValue AutoSafemodeDetect { get; set; }
		public TelemetryValue AutoSafemodeForce { get; set; }
		public TelemetryValue AutoDebugMode { get; set; }
		public TelemetryValue AutoCycleFitterMsgs { get; set; }
		public TelemetryValue AutoDelayBoot { get; set; }
		public TelemetryValue AutoIMtqIdleForce { get; set; }
		public TelemetryValue AutoIMtqRun { get; set; }
		public TelemetryValue IMtqDetumbleDuration { get; set; }
		public TelemetryValue IMtqActivecountOff { get; set; }
		public TelemetryValue IMtqActivecountIdle { get; set; }
		public TelemetryValue IMtqActivecountDetumble { get; set; }
		public TelemetryValue IMtqConfigBlock_size { get; set; }
		public TelemetryValue IMtqConfigDirty { get; set; }
		public TelemetryValue IMtqActivecountOff_remaining { get; set; }
		public TelemetryValue IMtqActivecountIdle_remaining { get; set; }
		public TelemetryValue IMtqActivecountDetumble_remaining { get; set; }
		public TelemetryValue IMtqCurrentMode { get; set; }
		public TelemetryValue IMtqCksum { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Gives every property a non-null value with raw 0, so the dashboard can read any of them
		/// before a block is decoded. BoolOnOff readings then show "Off" and raw readings show "0".
		/// </summary>
		public FitterDebug()
		{
			DtmfRejectedToneCount = new RawTelemetryValue(0, DataIndex.nullvalue);
			DeployCount0 = new RawTelemetryValue(0, DataIndex.nullvalue);
			DeployCount1 = new RawTelemetryValue(0, DataIndex.nullvalue);
			DeployCount2 = new RawTelemetryValue(0, DataIndex.nullvalue);
			StateCycle = new RawTelemetryValue(0, DataIndex.nullvalue);
			StateDeviceCycle = new RawTelemetryValue(0, DataIndex.nullvalue);
			StateSequence = new RawTelemetryValue(0, DataIndex.nullvalue);
			StateDeviceError = new RawTelemetryValue(0, DataIndex.nullvalue);
			StateDeviceEnable = new RawTelemetryValue(0, DataIndex.nullvalue);
			StateCksum = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseThresholdCurrent = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseThresholdVolts = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseHysteresisCurrent = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseHysteresisVolts = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipsePanelEnableCurrent = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipsePanelEnableVolts = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseMinNewModeDuration = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseNewModeDuration = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseActiveCountRxonly = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseActiveCountAmateur = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseActiveCountRxonlyRemaining = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseActiveCountAmateurRemaining = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseModulationDivider = new RawTelemetryValue(0, DataIndex.nullvalue);
			EclipseCksum = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeEpsTemp0 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeEpsTemp1 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeEpsTemp2 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeEpsTemp3 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeEpsTemp4 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeThresholdVolts0 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeThresholdVolts1 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeThresholdVolts2 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeThresholdVolts3 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeThresholdVolts4 = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeHysteresis = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeMinModeDuration = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeCurrentModeDuration = new RawTelemetryValue(0, DataIndex.nullvalue);
			SafeCksum = new RawTelemetryValue(0, DataIndex.nullvalue);
			// The antenna flags here and the Auto flags below are the BoolOnOff kind, to match the
			// single-bit reads Initialise uses for them.
			AntsARM = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA4B = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA4T = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA4S = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA3B = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA3T = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA3S = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsIGN = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA2B = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA2T = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA2S = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA1B = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA1T = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AntsA1S = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			BurnSideA0 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideA1 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideA2 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideA3 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideB0 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideB1 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideB2 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnSideB3 = new RawTelemetryValue(0, DataIndex.nullvalue);
			BurnCksum = new RawTelemetryValue(0, DataIndex.nullvalue);
			AutoBootloadFittermsgs = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoErrorDevice = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoAntsPowerCycle = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoEnableFitterUpload = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoEclipseSwitch = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoEclipseForce = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoSafemodeDetect = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoSafemodeForce = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoDebugMode = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoCycleFitterMsgs = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoDelayBoot = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoIMtqIdleForce = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			AutoIMtqRun = new BoolOnOffTelemetryValue(0, DataIndex.nullvalue);
			IMtqDetumbleDuration = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqActivecountOff = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqActivecountIdle = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqActivecountDetumble = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqConfigBlock_size = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqConfigDirty = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqActivecountOff_remaining = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqActivecountIdle_remaining = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqActivecountDetumble_remaining = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqCurrentMode = new RawTelemetryValue(0, DataIndex.nullvalue);
			IMtqCksum = new RawTelemetryValue(0, DataIndex.nullvalue);
		}
		#endregion

		#region Methods
		/// <summary>
		/// The fixed part, header byte included, spans 96 bytes: 1 header, 15 state, 21 eclipse, 27
		/// safe-mode, 2 antenna, 17 burn, 2 auto and 11 iMTQ. Any bytes past offset 95 are read as
		/// trace text.
		/// </summary>
		public void Initialise(byte[] rawData)
		{
			// The same stream is written and then read back. Position is rewound to the start
			// because writing leaves it after the copied data, where the first read would find
			// nothing.
			BitStream bs = new BitStream();
			bs.Write(rawData);
			bs.Position = 0;

			// If the first byte is anything else, nothing more is read, and every property and
			// TraceLines keep what they held before the call.
			if (Get8bitsAsUInt(bs) == 0xff) // known good tlm is a sign the demod is being or has been dumped
			{
				// The state section starts here at offset 1. DtmfRejectedToneCount fills offsets 1
				// to 2, and the three deploy counts take offsets 3, 4 and 5.
				DtmfRejectedToneCount = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				DeployCount0 = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				DeployCount1 = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				DeployCount2 = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				StateCycle = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				StateDeviceCycle = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				// This is the only 32-bit field in the block, filling offsets 8 to 11. The next
				// byte after StateCksum, offset 15, is skipped.
				StateSequence = new RawTelemetryValue(Get32bitsAsUInt(bs), DataIndex.nullvalue);
				StateDeviceError = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				StateDeviceEnable = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				StateCksum = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				Get8bitsAsUInt(bs); // byte combining 1 counter for each of the 5 deploys that have occurred
				// The eclipse section starts at offset 16. With the skipped byte after
				// EclipseCksum, it runs 21 bytes and ends at offset 36.
				EclipseThresholdCurrent = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseThresholdVolts = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseHysteresisCurrent = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseHysteresisVolts = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				EclipsePanelEnableCurrent = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipsePanelEnableVolts = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseMinNewModeDuration = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseNewModeDuration = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseActiveCountRxonly = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseActiveCountAmateur = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseActiveCountRxonlyRemaining = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseActiveCountAmateurRemaining = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseModulationDivider = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				EclipseCksum = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				Get8bitsAsUInt(bs); // byte combining 31 panic flags
				// The temperatures are the only 16-bit fields read through the signed helper, so
				// readings below zero stay negative. The safe-mode section spans offsets 37 to 63.
				SafeEpsTemp0 = new RawTelemetryValue(Get16bitsAsInt(bs), DataIndex.nullvalue);
				SafeEpsTemp1 = new RawTelemetryValue(Get16bitsAsInt(bs), DataIndex.nullvalue);
				SafeEpsTemp2 = new RawTelemetryValue(Get16bitsAsInt(bs), DataIndex.nullvalue);
				SafeEpsTemp3 = new RawTelemetryValue(Get16bitsAsInt(bs), DataIndex.nullvalue);
				SafeEpsTemp4 = new RawTelemetryValue(Get16bitsAsInt(bs), DataIndex.nullvalue);
				// The thresholds, hysteresis and durations are read unsigned, so each lies from 0
				// to 65535.
				SafeThresholdVolts0 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeThresholdVolts1 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeThresholdVolts2 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeThresholdVolts3 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeThresholdVolts4 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeHysteresis = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeMinModeDuration = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeCurrentModeDuration = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				SafeCksum = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				// The 16 antenna bits at offsets 64 to 65 are read in wire order, which is not the
				// order the properties are declared in. Every read here, spares included, must
				// stay in its place, because dropping one moves every later field by a bit.
				AntsA3S = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA3T = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA3B = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				Get1bitsAsInt(bs); // spare
				AntsA4S = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA4T = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA4B = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsARM = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA1S = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA1T = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA1B = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				Get1bitsAsInt(bs); // spare
				AntsA2S = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA2T = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsA2B = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AntsIGN = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				// The burn section is eight 16-bit values followed by a one-byte checksum, at
				// offsets 66 to 82.
				BurnSideA0 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideA1 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideA2 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideA3 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideB0 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideB1 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideB2 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnSideB3 = new RawTelemetryValue(Get16bitsAsUInt(bs), DataIndex.nullvalue);
				BurnCksum = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				// The 16 Auto bits at offsets 83 to 84 are eight flags, a spare, two iMTQ flags,
				// two unnamed bits, and then three more flags.
				AutoSafemodeForce = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoSafemodeDetect = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoEclipseForce = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoEclipseSwitch = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoEnableFitterUpload = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoAntsPowerCycle = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoErrorDevice = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoBootloadFittermsgs = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				Get1bitsAsInt(bs); // spare
				AutoIMtqIdleForce = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoIMtqRun = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				// These two bits are read and dropped so that AutoDelayBoot and the last two flags
				// land on their own bit positions.
				Get1bitsAsInt(bs);
				Get1bitsAsInt(bs);
				AutoDelayBoot = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoCycleFitterMsgs = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				AutoDebugMode = new BoolOnOffTelemetryValue(Get1bitsAsInt(bs), DataIndex.nullvalue);
				// The iMTQ section is eleven single bytes at offsets 85 to 95, and it ends the
				// fixed part.
				IMtqDetumbleDuration = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqActivecountOff = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqActivecountIdle = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqActivecountDetumble = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqConfigBlock_size = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqConfigDirty = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqActivecountOff_remaining = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqActivecountIdle_remaining = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqActivecountDetumble_remaining = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqCurrentMode = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);
				IMtqCksum = new RawTelemetryValue(Get8bitsAsUInt(bs), DataIndex.nullvalue);

				// now get the trace info
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Position and Length are measured in the same unit, so each pass takes one byte
				// until the copied data runs out. A block of exactly 96 bytes leaves the builder
				// empty and adds no trace lines.
				while (bs.Position < bs.Length) // fitter source guarantees unused trace buffer memory is set to 0s.
				{
					// ReadByte takes the next eight bits. The fixed part ends on a byte boundary
					// at 96 bytes, so each trace byte is read whole.
					int nextByte = bs.ReadByte();
					if (nextByte > 31 && nextByte < 127) // printable range in ascii - don't want to print control codes
					{
						// Inserting at the front reverses the bytes, so the last byte received
						// comes first. For example, the bytes 'x', 'Y', 'Z' build ",x", then
						// "Y,x", then "ZY,x". That string splits into the data "ZY" and "x".
						sb.Insert(0, (char)nextByte);
						// The comma lands just before the lowercase letter in the finished string,
						// so each lowercase letter starts a new datum. The bytes received after
						// it, up to the next lowercase letter or separator, form the datum before
						// it.
						if (nextByte > 96 && nextByte < 123) // lower case - normally omit so find start address
							sb.Insert(0, ',');
					}
					else
					{
						// Every byte outside the printable range, the zero fill included, becomes
						// a space, which separates lines. A run of such bytes produces empty
						// pieces that add nothing.
						sb.Insert(0, ' ');
					}
				}
				// The text is split on spaces into lines and then each line on commas into data.
				// Empty pieces from doubled separators or from a leading comma are skipped.
				foreach (string line in sb.ToString().Split(' '))
				{
					foreach (string datum in line.Split(','))
						if (!string.IsNullOrEmpty(datum))
							lineList.Add(new TraceLine(datum));
					// A null TraceLine is appended after every piece that holds text, so the
					// zero-filled tail adds none, and " ,bA" gives "bA", null.
					if (line.Length > 0)
						lineList.Add(new TraceLine(null));
				}
			}
		}

		/// <summary>
		/// Reads one bit and returns it as an int, so it can go straight into
		/// BoolOnOffTelemetryValue, where any non-zero value shows On. It is also used on its own
		/// to step over spare bits.
		/// </summary>
		int Get1bitsAsInt(BitStream bs)
		{
			int value = 0;
			bs.Read(out value, 0, 1);
			return value;
		}
		/// <summary>
		/// Reads eight bits into a byte, so results lie from 0 to 255. When its result is ignored,
		/// it serves to skip a whole byte.
		/// </summary>
		byte Get8bitsAsUInt(BitStream bs)
		{
			byte value = 0;
			bs.Read(out value, 0, 8);
			return value;
		}
		/// <summary>
		/// Reads sixteen bits into a short, so the raw value stored in the long is signed, from
		/// −32768 to 32767. Only the safe-mode temperatures use it.
		/// </summary>
		short Get16bitsAsInt(BitStream bs)
		{
			short value = 0;
			bs.Read(out value, 0, 16);
			return value;
		}
		/// <summary>
		/// Reads sixteen bits into a uint, giving 0 to 65535 with no sign. Get16bitsAsInt reads the
		/// same width as signed.
		/// </summary>
		uint Get16bitsAsUInt(BitStream bs)
		{
			uint value = 0;
			bs.Read(out value, 0, 16);
			return value;
		}
		/// <summary>
		/// Reads 32 bits into a uint, from 0 to 4294967295. The long raw value keeps the number
		/// unsigned, but TelemetryValue.AsInt casts it, so values above 2147483647 come out
		/// negative there.
		/// </summary>
		uint Get32bitsAsUInt(BitStream bs)
		{
			uint value = 0;
			bs.Read(out value, 0, 32);
			return value;
		}
		#endregion
	}
}
