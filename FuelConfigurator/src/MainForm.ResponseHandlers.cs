/*
 * Routes device replies to the form. UpdateData reads the address and command code from a received
 * frame, looks up the handler that FillCommandHandlersDict registered and the matching F2Device,
 * and calls the handler on the caller's thread. Handlers refresh labels, pages, charts and button
 * colours through SafeBeginInvoke, which queues the UI work to the UI thread. Most handlers act
 * only for the selected device. The imp-time, minimum-required, serial, firmware, test-flowmap and
 * double-flowrate handlers also reset bindings or add chart points for unselected devices.
 * UpdateData depends on commandHandlers, so FillCommandHandlersDict must run before the first
 * frame arrives.
 */
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.Device;
using FuelConfigurator.Login;
using FuelConfigurator.Utils;
using Fenvato.LLS_CRC;
using Fenvato.MathUtils;
using Fenvato.PopUpWindows;
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using static FuelConfigurator.Device.F2CommunicationHandler;

namespace FuelConfigurator
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The frame needs at least three bytes: byte 1 is the device address and byte 2 the
        /// command code. No other byte is read here.
        /// </summary>
        private void UpdateData(byte[] buffer)
        {
            // Frames that arrive while the form is closing are dropped before any lookup.
            if (Disposing || IsDisposed)
                return;

            byte dev_address = buffer[1];
            byte cmd_code = buffer[2];
            // A frame is handled only when its code has a handler and FindByAddress finds the
            // address; a miss is reported as -1. Otherwise it is only logged, for example code
            // 0x1A from address 5 logs "1A from 05 ignored".
            if (commandHandlers.TryGetValue(cmd_code, out var commandHandler) &&
                f2DevicesManager.FindByAddress(dev_address, out var device) != -1)
            {
                // The handler runs on this thread, and each handler decides for itself what to
                // marshal to the UI.
                commandHandler(device);
            }
            else
            {
                Logging.Logger.Log($"MainForm.UpdateData -> {cmd_code:X2} from {dev_address:X2} ignored");
            }
        }
        private void FillCommandHandlersDict()
        {
            // Indexer initializers overwrite rather than throw, so if two command constants shared
            // a value, the later entry would win without error. CMD_MINUTEMARK_START maps to an
            // empty action, so it counts as known and is not logged as ignored. All write and save
            // confirmations share one handler.
            var commandHandlersDict = new Dictionary<byte, Action<F2Device>>
            {
                [CMD_GET_MIN_REQUIRED] = Process_CMD_GET_MIN_REQUIRED,
                [CMD_GET_TOTAL] = Process_CMD_GET_TOTAL,
                [CMD_GET_FROMSTART] = Process_CMD_GET_FROMSTART,
                [CMD_SINGLEPARAM] = Process_CMD_SINGLEPARAM,
                [CMD_GET_UL] = Process_CMD_GET_UL,
                [CMD_GET_IMP_TIME] = Process_CMD_GET_IMP_TIME,
                [CMD_GET_CAM2_IMP_TIME] = Process_CMD_GET_CAM2_IMP_TIME,
                [CMD_GETWORKTIME_MS] = Process_CMD_GET_WORKTIME_MS,
                [CMD_GET_UNSAVED] = Process_CMD_GET_UNSAVED,
                [CMD_READ_ROTATIONS] = Process_CMD_READ_ROTATIONS,
                [CMD_CAM2_READ_ROTATIONS] = Process_CMD_CAM2_READ_ROTATIONS,
                [CMD_MINUTEMARK_START] = (_) => { },
                [CMD_MINUTEMARK_END] = Process_CMD_MINUTEMARK_END,
                [CMD_TEST_FLOWMAP] = Process_CMD_TEST_FLOWMAP,

                [CMD_READ_SERIAL] = Process_CMD_READ_SERIAL,
                [CMD_READ_FLOWMAP1] = Process_CMD_READ_FLOWMAP1,
                [CMD_READ_FLOWMAP2] = Process_CMD_READ_FLOWMAP2,
                [CMD_READ_FLOWMAP3] = Process_CMD_READ_FLOWMAP3,
                [CMD_READ_LIMIT_SETTINGS] = Process_CMD_READ_LIMIT_SETTINGS,
                [CMD_READ_FW_VERSION] = Process_CMD_READ_FW_VERSION,
                [CMD_READ_CAN_PARAMS] = Process_CMD_READ_CAN_PARAMS,
                [CMD_GET_UNIQUE_ID] = Process_CMD_GET_UNIQUE_ID,

                [CMD_GET_DRP_OPTIONS] = Process_CMD_GET_DRP_OPTIONS,
                [CMD_WRITE_SERIAL] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_ADDRESS_FLAGS] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_LIMIT_SETTINGS] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_FLOWMAP1] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_FLOWMAP2] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_FLOWMAP3] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_CAN_PARAMS] = Process_CMD_WRITE_SAVE,
                [CMD_SAVE_CALIBRATION] = Process_CMD_WRITE_SAVE,
                [CMD_WRITE_FLAGS_V2] = Process_CMD_WRITE_SAVE,
                [CMD_DCAM_WORK_MODE] = Process_CMD_DCAM_WORK_MODE,
                [CMD_DOUBLE_FROMSTART] = Process_CMD_DOUBLE_FROMSTART,
                [CMD_DOUBLE_FLOWRATES] = Process_CMD_DOUBLE_FLOWRATES,
                [CMD_DOUBLE_GET_VOLUMECORRECTION] = Process_CMD_DCAM_WORK_MODE,  // UpdateDoublePage shows the volume correction too
                [CMD_SET_DRP_OPTIONS] = Process_CMD_SET_DRP_OPTIONS,
            };
            // ToFrozenDictionary copies the entries into an immutable, lookup-optimised
            // dictionary, so later changes to commandHandlersDict would not reach commandHandlers.
            commandHandlers = commandHandlersDict.ToFrozenDictionary();
        }
        /// <summary>Received: CMD_set_drp_options</summary>
        private void Process_CMD_SET_DRP_OPTIONS(F2Device device)
        {
            // The selection is tested here, on the caller's thread, so replies from other devices
            // are dropped before anything is queued. The selection can still change before the
            // queued delegate runs.
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // The write button returns to the neutral colour once this reply arrives.
                bRsSettingsWrite.BackColor = Color.Gainsboro;
            }));
        }
        /// <summary>Received: CMD_write_flowmap3 <br/>
        ///                     CMD_write_flowmap2 <br/>
        ///                     CMD_write_flowmap1 <br/>
        ///                     CMD_write_limit_settings </summary>
        //  Send:     null
        private void Process_CMD_WRITE_SAVE(F2Device device)
        {
            // This uses SelectedDevice?.Address, so with no selection the comparison is null
            // against the address and the reply is ignored.
            if (f2DevicesManager.SelectedDevice?.Address != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateSaveAllButtonState(device);
            }));
        }
        /// <summary>Received: CMD_read_fw_version</summary>
        //  Send:     null
        private void Process_CMD_READ_FW_VERSION(F2Device device)
        {
            // The binding is reset for any device that answers. Only the selected device also
            // refreshes the title, and ?? false covers the case where nothing is selected.
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                f2DevicesManager.ResetDeviceBinding(device);
                if (f2DevicesManager.SelectedDevice?.Equals(device) ?? false)
                    UpdateTitleText();
            }));
        }
        /// <summary>Received: CMD_read_limit_settings</summary>
        //  Send:     null
        private void Process_CMD_READ_LIMIT_SETTINGS(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                writeLimitSettingsToForm(device);
            }));
        }
        /// <summary>Received: CMD_read_flowmap1</summary>
        //  Send:     null
        private void Process_CMD_READ_FLOWMAP1(F2Device device)
        {
            // Each flowmap read reply fills only its own part of the calibration table on the
            // form.
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                writeCalibrationPart1ToForm(device);
            }));
        }
        /// <summary>Received: CMD_read_flowmap2</summary>
        //  Send:     null
        private void Process_CMD_READ_FLOWMAP2(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                writeCalibrationPart2ToForm(device);
            }));
        }
        /// <summary>Received: CMD_read_flowmap3</summary>
        //  Send:     null
        private void Process_CMD_READ_FLOWMAP3(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                writeCalibrationPart3ToForm(device);
            }));
        }
        /// <summary>Received: CMD_read_serial</summary>
        //  Send:     null
        private void Process_CMD_READ_SERIAL(F2Device device)
        {
            // Here the selection test runs inside the UI delegate, after the binding reset. Every
            // device's binding is reset, and the test sees the selection as it is when the
            // delegate runs.
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                f2DevicesManager.ResetDeviceBinding(device);
                if (f2DevicesManager.SelectedAddress != device.Address)
                    return;

                UpdateTitleText();
                UpdateSettingsPage(device);
            }));
        }
        /// <summary>Received: CMD_dcam_work_mode</summary>
        //  Send:     null
        private void Process_CMD_DCAM_WORK_MODE(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateDoublePage(device);
            }));
        }
        /// <summary>Received: CMD_testFlowmap</summary>
        //  Send:     null
        private void Process_CMD_TEST_FLOWMAP(F2Device device)
        {
            // There is no selection check: replies from any device plot on one shared chart form.
            // That form is created on first use, switched to a logarithmic X axis and shown if
            // hidden.
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                chartForm ??= new();
                chartForm.SetXLog(true);
                if (!chartForm.Visible)
                    chartForm.Show();

                // tmp1 = 3.6 × (pulseVolume_ul / 1000) × minute_ms / 60. For example,
                // pulseVolume_ul 1000 and minute_ms 60000 give 3.6 × 1 × 60000 / 60 = 3600.
                float tmp1 = 3.6f * (device.pulseVolume_ul / 1000) * device.minute_ms / 60f;
                // X is tmp1 divided by three times the first test value, and Y is three times the
                // second; with a first value of 100, X = 3600 / 300 = 12. Both test values are
                // read from the communications handler when this delegate runs, not when the frame
                // arrived.
                chartForm.AddXY(tmp1 / (f2CommunicationsHandler.test_uint_values[0] * 3),
                    f2CommunicationsHandler.test_uint_values[1] * 3);
            }));
        }
        /// <summary>Received: CMD_minuteMark_end</summary>
        //  Send:     null
        private void Process_CMD_MINUTEMARK_END(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // The green highlight depends on the formatted text, so it applies only when
                // NumberFormatter renders minute_ms exactly as "60 000". Any other text resets the
                // button to the neutral colour.
                NumberFormatter.SetFormat(tbCalibratedMinute, device.minute_ms);
                if (tbCalibratedMinute.Text == "60 000")
                    bCalibrateInternalTimer.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
                else
                    bCalibrateInternalTimer.BackColor = Color.Gainsboro;

                // The save-all button state is re-evaluated after the minute value changes.
                UpdateSaveAllButtonState(device);
            }));
        }
        /// <summary>Received: CMD_read_rotations</summary>
        //  Send:     null
        private void Process_CMD_READ_ROTATIONS(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelDebugRotations(device);
            }));
        }
        /// <summary>Received: CMD_cam2_read_rotations</summary>
        //  Send:     null
        private void Process_CMD_CAM2_READ_ROTATIONS(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelDebugCam2Rotations(device);
            }));
        }
        /// <summary>Received: CMD_get_unsaved</summary>
        //  Send:     null
        private void Process_CMD_GET_UNSAVED(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelDebugFuelUnsaved(device);
            }));
        }
        /// <summary>Received: CMD_get_worktime_ms</summary>
        //  Send:     null
        private void Process_CMD_GET_WORKTIME_MS(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelDebugWorktimeMs(device);
            }));
        }
        /// <summary>Received: CMD_get_imp_time</summary>
        //  Send:     null
        private void Process_CMD_GET_IMP_TIME(F2Device device)
        {
            // This runs for every device: it resets the binding, adds an assumed-forward chart
            // point when assumed flow is in use and refreshes chart panel data. When the
            // connection tab is open, it also updates the panels for this serial number.
            SafeBeginInvoke(new MethodInvoker(() =>
            {     
                f2DevicesManager.ResetDeviceBinding(device);

                if (F2Device.UseAssumedFlowrate)
                    AddFlowOnChart(device, FlowChartType.AssumedForward);

                writeChartPanelData();
                if (tabControl1.SelectedTab.Equals(tabPageConnection))
                    ShowAssumedFlowOnPanels(device.SerialNumber, (float)device.cam1_AssumedFlowrate);

                // Adds the volume for one timer period: the rate times Interval ms divided by
                // 3,600,000 ms per hour. For example, a rate of 36 with a 1000 ms interval adds
                // 0.01. The step uses the timer interval, not the measured time between replies.
                device.integratedVolumeFromStart += device.MappedAssumedFlowrate * (timerAutoUpdate.Interval / 3600_000.0);
                
                // The integration above happens before this check, so unselected devices keep
                // accumulating too.
                if (f2DevicesManager.SelectedAddress != device.Address)
                    return;

                UpdateCheckLabelDebugImpTimes(device);
            }));
        }
        private void ShowAssumedFlowOnPanels(string serialNumber, float value)
        {
            // Nothing is set while the chart panel is hidden. Every panel that matches the serial
            // number gets the value, and if none match, nothing changes.
            if (!ChartPanelVisible)
                return;

            var controls = FindChartPanelsFor(serialNumber);
            foreach (var control in controls)
            {
                control.Value = value;
            }
        }
        /// <summary>Received: CMD_get_cam2_imp_time</summary>
        //  Send:     null
        private void Process_CMD_GET_CAM2_IMP_TIME(F2Device device)
        {
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                f2DevicesManager.ResetDeviceBinding(device);

                // Same flow as the cam1 handler, but it plots the backward series and skips the
                // panel update and volume integration.
                if (F2Device.UseAssumedFlowrate)
                    AddFlowOnChart(device, FlowChartType.AssumedBackward);

                if (f2DevicesManager.SelectedAddress != device.Address)
                    return;

                UpdateCheckLabelCam2DebugImpTimes(device);
            }));
        }
        /// <summary>Received: CMD_get_ul</summary>
        //  Send:     null
        private void Process_CMD_GET_UL(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelDebugFuelUl(device);
            }));
        }
        /// <summary>Received: CMD_get_fromstart</summary>
        //  Send:     null
        private void Process_CMD_GET_FROMSTART(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelFromStart(device);
            }));
        }
        /// <summary>Received: CMD_get_total</summary>
        //  Send:     null
        private void Process_CMD_GET_TOTAL(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateCheckLabelTotal(device);
            }));
        }
        /// <summary>Received: CMD_get_min_required</summary>
        //  Send:     null
        private void Process_CMD_GET_MIN_REQUIRED(F2Device device)
        {
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // Only while calibration is allowed: a change in the Hall bit pattern is recorded
                // and restarts timeSinceLastVolUpdate, so that timer counts from the last sensor
                // change.
                if (loginManager.AllowCalibration && device.last_hall_states != device.hall_states)
                {
                    device.last_hall_states = device.hall_states;
                    device.timeSinceLastVolUpdate.Restart();
                }

                f2DevicesManager.ResetDeviceBinding(device);

                // Calibrated total flow is charted only when assumed flow is off; in the other
                // mode the imp-time handler charts the assumed flow.
                if (!F2Device.UseAssumedFlowrate)
                    AddFlowOnChart(device, FlowChartType.CalibratedTotal);

                // Sound, binding and chart updates run for every device; the labels below update
                // only for the selected one.
                PlaySoundIfNeeded(device);

                if (f2DevicesManager.SelectedAddress != device.Address)
                    return;

                UpdateCheckLabelTotal(device);
                UpdateCheckLabelFromStart(device);
                UpdateCheckLabelHallStates(device);
                UpdateCheckLabelCalibratedFlow(device);
            }));
        }

        /// <summary>Received: CMD_double_flowrates</summary>
        private void Process_CMD_DOUBLE_FLOWRATES(F2Device device)
        {
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // For a double-cam device in calibrated mode, one reply adds a point to both the
                // forward and backward series.
                if (!F2Device.UseAssumedFlowrate && device.IsDoubleCamDevice)
                {
                    AddFlowOnChart(device, FlowChartType.CalibratedForward);
                    AddFlowOnChart(device, FlowChartType.CalibratedBackward);
                }
            }));
        }
        /// <summary>Received: CMD_double_fromstart</summary>
        private void Process_CMD_DOUBLE_FROMSTART(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // The forward/backward since-start block is refreshed only for the selected
                // device.
                UpdateCheckLabelDoubleForward(device);
            }));
        }

        private void Process_CMD_READ_CAN_PARAMS(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // CAN and RS parameters read back from the selected device refresh that page.
                UpdateCanRsPage(device);
            }));
        }

        private void Process_CMD_GET_DRP_OPTIONS(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // The DRP option controls are refreshed only from the selected device's reply.
                UpdateDrpOptions(device);
            }));
        }

        private void Process_CMD_GET_UNIQUE_ID(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                UpdateUniqueID(device);
            }));
        }

        private void Process_CMD_SINGLEPARAM(F2Device device)
        {
            if (f2DevicesManager.SelectedAddress != device.Address)
                return;

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // A single-parameter reply refreshes the RFID/DRP test block for the selected
                // device.
                UpdateCheckLabelBlockRfidDrpTest(device);
            }));
        }
    }
}
