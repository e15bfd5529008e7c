#!/usr/bin/env python3
"""STAND-IN for the F2 fuel flowmeter hardware (no real devices here).

A small simulator of F2 flowmeters on an RS-485 bus, for trying and testing FuelConfigurator
without hardware. It makes a pseudo terminal (pty), links /dev/ttyUSB<N> to it (so the program's
COM list shows it), and answers the requests of
FuelConfigurator/src/Device/F2CommunicationHandler.cs for a few simulated
devices: request header 0x33, response header 0x23, bytes [0]=packet id, [1]=address, [2]=command,
little-endian numbers, the LLS CRC (Dallas/Maxim CRC-8, poly 0x31 reflected = 0x8C, init 0, over every
byte but the last, stored in the last byte). LLS requests 0x31/cmd 0x06 are answered with header 0x3E
on the DRP addresses. Python 3, standard library only, Linux.

Start (as root, or give --link to a writable path):
    python3 stubs/f2-flowmeter-standin.py                      # default devices, /dev/ttyUSB9
    python3 stubs/f2-flowmeter-standin.py -n 9 -v --state-file /tmp/f2state.json \\
        --device 5:CAN_1.5.9:1234567 --device 7:DCAN_1.5.9:7654321:flow=60,flow2=45
Then in FuelConfigurator: pick /dev/ttyUSB9 in the COM list, Connect (it scans 1..40), or Scan.
Stop with Ctrl+C or SIGTERM: the link is removed.

Device spec: ADDRESS:FIRMWARE:SERIAL[:key=value,...]; keys: flow (L/h, camera 1), flow2 (L/h, camera 2
of DCAN), pcb (pcb type byte), rfid (RFID value), drp (0/1), clock (device clock factor, 1.0 = exact),
sensors (hall sensors per camera, 3 or 2; with 2 the third impulse time is 0).
Several devices may share one serial number (just give the same SERIAL).

Control (lines on stdin, or written to the FIFO given by --control):
    mute ADDR [SECONDS]   device stops answering (for SECONDS, or until unmute)
    unmute ADDR
    flow ADDR LPH [LPH2]  set the simulated flow (negative = backward)
    power ADDR            physical power cycle: leaves CAN mode, reloads the saved settings
    rfid ADDR VALUE       RFID value reported by CMD_SINGLEPARAM
    drp ADDR on|off       DRP simulation (LLS 0x31 answers) on/off
    state                 print the state JSON on stdout (and write the state file)
    quit
ADDR is the device's current address ("all" = every device).

State file (--state-file PATH): JSON written atomically after every write command, after control
commands and about once a second: {"port", "pty", "time", "devices": [{"index", "address", "serial",
"firmware", "type", "double_cam", "muted", "can_mode", "realtime", "flow_lph", "flow2_lph", "drp",
"rfid", "config": {...live settings...}, "saved": {...persistent settings...}, "unsaved_changes",
"counters": {...}, "test_pulses", "reboots", "minute_mark_last_elapsed_ms", "requests": {CMD: count},
"last_write"}]}.
"""

import argparse
import errno
import hashlib
import json
import os
import random
import select
import signal
import stat
import sys
import time
import tty

# ---------------------------------------------------------------- protocol constants (from the handler)
REQUEST_HEADER = 0x33
RESPONCE_HEADER = 0x23
ALT_REQUEST_HEADER = 0x31
ALT_RESPONCE_HEADER = 0x3E

CMD = {
    1: "CMD_GET_MIN_REQUIRED", 2: "CMD_GET_TOTAL", 3: "CMD_GET_FROMSTART", 4: "CMD_TEST_FLOWMAP",
    5: "CMD_GET_UNSAVED", 6: "CMD_SINGLEPARAM", 7: "CMD_GETWORKTIME_MS", 8: "CMD_GET_UL",
    9: "CMD_GET_IMP_TIME", 10: "CMD_TEST_PULSE", 11: "CMD_REBOOT", 12: "CMD_MINUTEMARK_START",
    13: "CMD_MINUTEMARK_END", 14: "CMD_READ_ROTATIONS", 15: "CMD_SWITCH_TO_CAN", 16: "CMD_READ_SERIAL",
    17: "CMD_READ_FLOWMAP1", 18: "CMD_READ_FLOWMAP2", 19: "CMD_READ_FLOWMAP3",
    20: "CMD_READ_LIMIT_SETTINGS", 21: "CMD_READ_FW_VERSION", 26: "CMD_READ_CAN_PARAMS",
    29: "CMD_GET_DRP_OPTIONS", 30: "CMD_GET_UNIQUE_ID", 31: "CMD_SWITCH_TO_REALTIME",
    32: "CMD_WRITE_SERIAL", 33: "CMD_WRITE_FLOWMAP1", 34: "CMD_WRITE_FLOWMAP2", 35: "CMD_WRITE_FLOWMAP3",
    36: "CMD_WRITE_LIMIT_SETTINGS", 37: "CMD_WRITE_ADDRESS_FLAGS", 38: "CMD_SAVE_CALIBRATION",
    39: "CMD_SAVE_RESET_ALL", 40: "CMD_RESET_FROMSTART", 42: "CMD_WRITE_CAN_PARAMS", 44: "CMD_SET_TOTAL",
    45: "CMD_SET_DRP_OPTIONS", 46: "CMD_WRITE_ADDRESS_V2", 47: "CMD_WRITE_FLAGS_V2",
    64: "CMD_DCAM_WORK_MODE", 65: "CMD_DOUBLE_FROMSTART", 66: "CMD_DOUBLE_FLOWRATES",
    67: "CMD_DOUBLE_GET_VOLUMECORRECTION", 68: "CMD_DOUBLE_SET_VOLUMECORRECTION",
    71: "CMD_GET_CAM2_WORKTIME_MS", 73: "CMD_GET_CAM2_IMP_TIME", 78: "CMD_CAM2_READ_ROTATIONS",
    79: "CMD_CAM2_SWITCH_TO_REALTIME",
}
# request lengths as GenerateByteBuffer makes them (CRC included); all others are 4 bytes
REQUEST_LEN = {4: 8, 32: 20, 33: 28, 34: 28, 35: 28, 36: 16, 37: 6, 42: 9, 44: 12, 45: 6, 46: 5,
               47: 6, 64: 5, 68: 16}
# commands after which the state file is written at once
WRITE_CMDS = {10, 11, 13, 15, 31, 79, 32, 33, 34, 35, 36, 37, 38, 39, 40, 42, 44, 45, 46, 47, 68}
DOUBLE_ONLY_CMDS = {65, 66, 67, 68, 71, 73, 78, 79}

CAM1_BITS = (0x10, 0x01, 0x02)   # hall sensors of camera F (hall_dev / DirectFlowProcessor)
CAM2_BITS = (0x20, 0x04, 0x08)   # camera R of double-camera devices (MainForm.InfoBlocks hall states)

CHAMBER_UL = 10000.0              # physical volume of one rotation, uL
REALTIME_SECONDS = 30.0
MINUTE_MARK_SPAN_MS = 30000.0     # MinuteCalibration sends END 30 s after START; a minute is twice that
UNSAVED_LIMIT_ML = 1000
REBOOT_SECONDS = 1.0              # btRebootDevice asks the serial again after 20 x 60 ms of progress


def lls_crc(data):
    crc = 0
    for b in data:
        for _ in range(8):
            mix = (crc ^ b) & 1
            crc >>= 1
            if mix:
                crc ^= 0x8C
            b >>= 1
    return crc


def with_crc(body):
    body = bytes(body)
    return body + bytes([lls_crc(body)])


def u32(v):
    return (int(v) & 0xFFFFFFFF).to_bytes(4, "little")


def s32(v):
    v = int(v)
    v = max(-0x80000000, min(0x7FFFFFFF, v))
    return v.to_bytes(4, "little", signed=True)


def u24(v):
    return (int(v) & 0xFFFFFF).to_bytes(3, "little")


def u16(v):
    return (int(v) & 0xFFFF).to_bytes(2, "little")


def rd_u32(b, i):
    return int.from_bytes(b[i:i + 4], "little")


def rd_s32(b, i):
    return int.from_bytes(b[i:i + 4], "little", signed=True)


def sbyte(v):
    return v - 256 if v >= 128 else v


def default_flowmap(sensor_count=3, pulse_ul=10000, minute_ms=60000):
    """Flowmap.Reset(): rows 1, 2, 4, 8, 20, 50 L/h; coefficients 10700, 10400, 10200, 10100..."""
    one_unit_time = 3.6 * (pulse_ul / 1000.0) * minute_ms / 60.0
    flows = (1.0, 2.0, 4.0, 8.0, 20.0, 50.0)
    coeffs = (10700, 10400, 10200, 10100, 10100, 10100)
    fm = []
    for f, c in zip(flows, coeffs):
        t = int(one_unit_time / f / sensor_count + 0.5)
        k = int(c / sensor_count + 0.5)
        fm += [t, k, k]
    return fm


def parse_firmware(fw):
    kind, _, ver = fw.partition("_")
    try:
        version = tuple(int(x) for x in ver.split("."))
    except ValueError:
        version = ()
    return kind.upper(), version


# ---------------------------------------------------------------- one camera
class Cam:
    def __init__(self, bits, asym):
        self.bits = bits
        self.asym = asym          # per-sensor mechanical asymmetry of the impulse times
        self.rot = 0.0            # signed rotations (physical)
        self.last_pulse = time.monotonic()
        self.sensor_index = 0
        self.sensors = 3
        self.flow = 0.0           # L/h, signed (negative = backward)

    def advance(self, dt):
        """Moves the camera by dt seconds; returns the rotations made (signed)."""
        d = self.flow / 3600.0 * dt * 1e6 / CHAMBER_UL
        before = self.rot
        self.rot += d
        if int(before * 3 // 1) != int(self.rot * 3 // 1):
            self.last_pulse = time.monotonic()
        return d

    def phase(self):
        return self.rot - (self.rot // 1)

    def hall_byte(self):
        p = self.phase() * 3
        s = int(p) % 3
        return self.bits[s] if (p - int(p)) < 0.5 else 0

    def sensor_time_real_ms(self):
        if abs(self.flow) < 1e-9:
            return 0.0
        return (CHAMBER_UL / self.sensors) / 1e6 / (abs(self.flow) / 3.6e6)


# ---------------------------------------------------------------- one device
class Device:
    def __init__(self, index, address, firmware, serial, opts, default_flow, default_flow2, drp):
        self.index = index
        self.firmware = firmware
        self.kind, self.version = parse_firmware(firmware)
        self.double = self.kind == "DCAN"
        self.clock = float(opts.get("clock", 1.0))
        self.pcb = int(opts.get("pcb", 1))
        self.rfid = int(opts.get("rfid", 0))
        self.drp = bool(int(opts.get("drp", 1 if drp else 0)))
        self.unique_id = hashlib.sha1(f"{serial}/{address}/{index}".encode()).digest()[:12]
        sensors = int(opts.get("sensors", 3))
        self.config = {
            "address": address,
            "serial": serial,
            "flowmap": default_flowmap(sensors),
            "flowmap_used": 0,
            "cam1_direction": 1,
            "cam2_direction": 1,
            "sensor_count": sensors,
            "max_time_inactive_ms": 20000,
            "threshold_flow": 5000,
            "pulse_volume_ul": 10000,
            "minute_ms": int(round(60000 * self.clock)),
            "can_timeout_ms": 0 if self.kind == "RS" else 30000,
            "second_drp_addr": 0,
            "dcam_mode": 0,
            "volume_correction": [1000] * 6,
        }
        self.saved = json.loads(json.dumps(self.config))
        self.cam1 = Cam(CAM1_BITS, (0.012, -0.004, -0.008))
        self.cam2 = Cam(CAM2_BITS, (-0.006, 0.010, -0.004))
        self.cam1.sensors = self.cam2.sensors = sensors
        self.cam1.flow = float(opts.get("flow", default_flow))
        self.cam2.flow = float(opts.get("flow2", default_flow2)) if self.double else 0.0
        self.c = {k: 0.0 for k in (
            "total_high_ul", "total_low_ul", "fromstart_high_ul", "fromstart_low_ul",
            "worktime_total_high_ms", "worktime_total_low_ms", "worktime_total_error_ms",
            "worktime_fromstart_high_ms", "worktime_fromstart_low_ms", "worktime_fromstart_error_ms",
            "forward_ul", "backward_ul", "cam1_fromstart_forward_ul", "cam2_fromstart_forward_ul",
            "unsaved_low_ul", "unsaved_high_ul", "cam1_delta_ul", "cam2_delta_ul")}
        self.muted_until = None      # None = answering, float('inf') = muted until unmute
        self.can_mode = False
        self.reboot_until = 0.0
        self.minute_start = None
        self.minute_last_elapsed = None
        self.test_pulses = 0
        self.reboots = 0
        self.requests = {}
        self.last_write = None
        self.last_update = time.monotonic()

    # ---- helpers
    @property
    def address(self):
        return self.config["address"]

    def has_version(self, v):
        return self.version >= v

    def coeff_per_sensor(self, imp_time_dev_ms):
        """Coefficient (uL per sensor pulse) of the used flowmap column for an impulse time (device ms)."""
        fm = self.config["flowmap"]
        col = 2 if self.config["flowmap_used"] else 1
        rows = sorted(((fm[i * 3], fm[i * 3 + col]) for i in range(6)), reverse=True)  # slow -> fast
        if imp_time_dev_ms <= 0:
            return rows[-1][1]
        if imp_time_dev_ms >= rows[0][0]:
            return rows[0][1]
        if imp_time_dev_ms <= rows[-1][0]:
            return rows[-1][1]
        for (t0, c0), (t1, c1) in zip(rows, rows[1:]):
            if t1 <= imp_time_dev_ms <= t0:
                if t0 == t1:
                    return c0
                return c0 + (c1 - c0) * (t0 - imp_time_dev_ms) / (t0 - t1)
        return rows[-1][1]

    def cam_ul_per_rotation(self, cam):
        t = cam.sensor_time_real_ms() * self.clock
        k = self.coeff_per_sensor(t) * self.config["sensor_count"]
        if self.double:
            k *= self.config["volume_correction"][self.closest_row(t)] / 1000.0
        return k

    def closest_row(self, imp_time_dev_ms):
        fm = self.config["flowmap"]
        best, row = None, 0
        for i in range(6):
            d = abs(fm[i * 3] - imp_time_dev_ms)
            if best is None or d < best:
                best, row = d, i
        return row

    def cam_calibrated_flow(self, cam, direction):
        """L/h, signed by the counted direction."""
        if abs(cam.flow) < 1e-9:
            return 0.0
        sign = 1 if cam.flow * direction > 0 else -1
        return sign * abs(cam.flow) * self.cam_ul_per_rotation(cam) / CHAMBER_UL

    def calibrated_flow(self):
        f = self.cam_calibrated_flow(self.cam1, self.config["cam1_direction"])
        if self.double:
            f -= self.cam_calibrated_flow(self.cam2, self.config["cam2_direction"])
        return f

    # ---- simulation
    def update(self, now):
        dt = now - self.last_update
        self.last_update = now
        if dt <= 0:
            return
        dt_flow = dt   # the fuel flows and is counted also while the device is silent (CAN mode, reboot)
        vols = []
        for cam, direction, key in ((self.cam1, self.config["cam1_direction"], "cam1"),
                                    (self.cam2, self.config["cam2_direction"], "cam2")):
            if cam is self.cam2 and not self.double:
                vols.append(0.0)
                continue
            per_rot = self.cam_ul_per_rotation(cam)
            rots = cam.advance(dt_flow)
            ul = abs(rots) * per_rot
            self.c[key + "_delta_ul"] = per_rot / self.config["sensor_count"] if abs(cam.flow) > 1e-9 else 0
            counted = ul if cam.flow * direction > 0 else -ul
            if counted > 0:
                self.c[key + "_fromstart_forward_ul"] += counted
            vols.append(counted)
        net = vols[0] - vols[1] if self.double else vols[0]
        flow = abs(self.calibrated_flow())
        load = "high" if flow * 1000 >= self.config["threshold_flow"] else "low"
        if net >= 0:
            self.c["forward_ul"] += net
        else:
            self.c["backward_ul"] += -net
        self.c[f"total_{load}_ul"] = max(0.0, self.c[f"total_{load}_ul"] + net)
        self.c[f"fromstart_{load}_ul"] = max(0.0, self.c[f"fromstart_{load}_ul"] + net)
        self.c[f"unsaved_{load}_ul"] += abs(net)
        if (self.c["unsaved_low_ul"] + self.c["unsaved_high_ul"]) / 1000.0 >= UNSAVED_LIMIT_ML:
            self.c["unsaved_low_ul"] = self.c["unsaved_high_ul"] = 0.0
        if abs(self.cam1.flow) > 1e-9 or (self.double and abs(self.cam2.flow) > 1e-9):
            ms = dt * 1000.0 * self.clock
            self.c[f"worktime_total_{load}_ms"] += ms
            self.c[f"worktime_fromstart_{load}_ms"] += ms

    def hall_states(self):
        h = self.cam1.hall_byte()
        if self.double:
            h |= self.cam2.hall_byte()
        return h

    # ---- derived values for the responses
    def total_ul(self):
        return self.c["total_high_ul"] + self.c["total_low_ul"]

    def fromstart_ul(self):
        return self.c["fromstart_high_ul"] + self.c["fromstart_low_ul"]

    def wt_min(self, *keys):
        return int(sum(self.c[k] for k in keys) // 60000)

    def counters_json(self):
        d = {k: round(v, 3) for k, v in self.c.items()}
        d["volume_total_l"] = round(self.total_ul() / 1e6, 4)
        d["volume_fromstart_l"] = round(self.fromstart_ul() / 1e6, 4)
        d["worktime_total_min"] = self.wt_min("worktime_total_high_ms", "worktime_total_low_ms")
        d["worktime_fromstart_min"] = self.wt_min("worktime_fromstart_high_ms", "worktime_fromstart_low_ms")
        d["calibrated_flow_lph"] = round(self.calibrated_flow(), 3)
        d["cam1_rotations"] = int(self.cam1.rot * self.config["cam1_direction"])
        d["cam2_rotations"] = int(self.cam2.rot * self.config["cam2_direction"])
        d["hall_states"] = self.hall_states()
        return d

    def to_json(self, now):
        muted = self.muted_until is not None and now < self.muted_until
        return {
            "index": self.index,
            "address": self.address,
            "serial": self.config["serial"],
            "firmware": self.firmware,
            "type": self.kind,
            "double_cam": self.double,
            "muted": muted,
            "can_mode": self.can_mode,
            "rebooting": now < self.reboot_until,
            "realtime": False,
            "flow_lph": self.cam1.flow,
            "flow2_lph": self.cam2.flow,
            "drp": self.drp,
            "rfid": self.rfid,
            "pcb_type": self.pcb,
            "unique_id": self.unique_id.hex(),
            "config": self.config,
            "saved": self.saved,
            "unsaved_changes": self.config != self.saved,
            "counters": self.counters_json(),
            "test_pulses": self.test_pulses,
            "reboots": self.reboots,
            "minute_mark_last_elapsed_ms": self.minute_last_elapsed,
            "requests": self.requests,
            "last_write": self.last_write,
        }

    def answers(self, now):
        if self.can_mode or now < self.reboot_until:
            return False
        if self.muted_until is not None:
            if now < self.muted_until:
                return False
            self.muted_until = None
        return True

    # ---- requests
    def handle(self, req, bus, now):
        """Returns the response bytes (CRC included) or None (no answer)."""
        cmd = req[2]
        name = CMD.get(cmd, f"CMD_{cmd}")
        self.requests[name] = self.requests.get(name, 0) + 1
        if cmd in DOUBLE_ONLY_CMDS and not self.double:
            return None
        a = self.address
        cfg = self.config

        def resp(*parts):
            return with_crc(bytes([RESPONCE_HEADER, a, cmd]) + b"".join(parts))

        def ack():
            self.last_write = {"cmd": name, "time": time.time()}
            return resp()

        if cmd == 1:
            return resp(u32(self.total_ul() // 10000), u32(self.fromstart_ul() // 10000),
                        u24(self.wt_min("worktime_total_high_ms", "worktime_total_low_ms")),
                        u24(self.wt_min("worktime_fromstart_high_ms", "worktime_fromstart_low_ms")),
                        s32(round(self.calibrated_flow() * 1000)), bytes([self.hall_states()]))
        if cmd == 2:
            return resp(u32(self.c["total_high_ul"] // 10000), u32(self.c["total_low_ul"] // 10000),
                        u24(self.wt_min("worktime_total_high_ms")), u24(self.wt_min("worktime_total_low_ms")),
                        u24(self.wt_min("worktime_total_error_ms")))
        if cmd == 3:
            return resp(u32(self.c["fromstart_high_ul"] // 10000), u32(self.c["fromstart_low_ul"] // 10000),
                        u24(self.wt_min("worktime_fromstart_high_ms")),
                        u24(self.wt_min("worktime_fromstart_low_ms")),
                        u24(self.wt_min("worktime_fromstart_error_ms")))
        if cmd == 4:
            t = rd_u32(req, 3)
            return resp(u32(t), u32(round(self.coeff_per_sensor(t))))
        if cmd == 5:
            return resp(u32(self.c["unsaved_low_ul"] // 1000), u32(self.c["unsaved_high_ul"] // 1000),
                        u32(UNSAVED_LIMIT_ML))
        if cmd == 6:   # RFID value: the handler takes u32 at 3 from a 9-byte message
            return resp(u32(self.rfid), b"\x00")
        if cmd in (7, 71):
            cam = self.cam1 if cmd == 7 else self.cam2
            p = "worktime_fromstart_"
            since = (now - cam.last_pulse) * 1000 * self.clock if abs(cam.flow) > 1e-9 else 0
            return resp(u32(since), u32(self.c[p + "error_ms"] % 60000),
                        u32(self.c[p + "high_ms"] % 60000), u32(self.c[p + "low_ms"] % 60000))
        if cmd == 8:
            body = [u32(self.fromstart_ul() % 10000), u32(self.c["backward_ul"] % 10000),
                    u32(self.c["cam1_delta_ul"])]
            if self.double:
                body.append(u32(self.c["cam2_delta_ul"]))
            return resp(*body)
        if cmd in (9, 73):
            cam = self.cam1 if cmd == 9 else self.cam2
            direction = cfg["cam1_direction"] if cmd == 9 else cfg["cam2_direction"]
            t = cam.sensor_time_real_ms() * self.clock
            if t <= 0 or t > cfg["max_time_inactive_ms"]:
                return resp(u32(0), u32(0), u32(0), s32(0))
            times = [max(1, round(t * (1 + asym + random.uniform(-0.003, 0.003)))) for asym in cam.asym[:cam.sensors]]
            avg = round(sum(times) / cam.sensors)
            times += [0] * (3 - cam.sensors)   # a two-sensor device reports 0 as the third time
            sign = 1 if cam.flow * direction > 0 else -1
            return resp(u32(times[0]), u32(times[1]), u32(times[2]), s32(sign * avg))
        if cmd == 10:
            self.test_pulses += 1
            self.last_write = {"cmd": name, "time": time.time()}
            return None
        if cmd == 11:
            self.reboot(now)
            self.last_write = {"cmd": name, "time": time.time()}
            return None
        if cmd == 12:
            self.minute_start = now
            return resp()
        if cmd == 13:
            if self.minute_start is not None:
                elapsed = (now - self.minute_start) * 1000.0
                self.minute_last_elapsed = round(elapsed)
                cfg["minute_ms"] = int(round(elapsed * self.clock * 60000.0 / MINUTE_MARK_SPAN_MS))
                self.minute_start = None
                self.last_write = {"cmd": name, "time": time.time()}
            return resp(u32(cfg["minute_ms"]))
        if cmd in (14, 78):
            cam, direction = (self.cam1, cfg["cam1_direction"]) if cmd == 14 else (self.cam2, cfg["cam2_direction"])
            return resp(s32(int(cam.rot * direction)))
        if cmd == 15:
            self.can_mode = True
            self.last_write = {"cmd": name, "time": time.time()}
            return None
        if cmd == 16:
            s = cfg["serial"].encode("ascii", "replace")[:15]
            # L = length + 1, no terminator: LogAnalyzer expects L + 4 bytes, and 15 chars must fit the handler's 20
            return resp(bytes([len(s) + 1]), s)
        if cmd in (17, 18, 19):
            part = cmd - 17
            data = b"".join(s32(v) for v in cfg["flowmap"][part * 6:part * 6 + 6])
            if cmd == 19:
                flags = (cfg["flowmap_used"] & 1) | (2 if cfg["cam1_direction"] < 0 else 0) \
                        | (4 if cfg["cam2_direction"] < 0 else 0) | ((cfg["sensor_count"] & 7) << 5)
                data += bytes([flags])
            return resp(data)
        if cmd == 20:
            return resp(u32(cfg["max_time_inactive_ms"]), u32(cfg["threshold_flow"]),
                        u32(cfg["pulse_volume_ul"]), u32(cfg["minute_ms"]))
        if cmd == 21:
            fw = self.firmware.encode("ascii", "replace")[:13].ljust(8)
            return resp(fw)
        if cmd == 26:
            return resp(u32(cfg["can_timeout_ms"]), bytes([1 if self.can_mode else 0]))
        if cmd == 29:
            return resp(bytes([cfg["second_drp_addr"] & 15, 0]))
        if cmd == 30:
            return resp(self.unique_id, bytes([self.pcb & 0xFF]))
        if cmd in (31, 79):
            if not self.has_version((1, 5, 6)):
                return None
            bus.start_realtime(self, self.cam1 if cmd == 31 else self.cam2, now)
            return None
        if cmd == 32:
            n = max(0, min(req[3] - 1, 15))
            cfg["serial"] = req[4:4 + n].decode("ascii", "replace").rstrip("\x00")
            return ack()
        if cmd in (33, 34, 35):
            part = cmd - 33
            cfg["flowmap"][part * 6:part * 6 + 6] = [rd_s32(req, 3 + 4 * i) for i in range(6)]
            return ack()
        if cmd == 36:
            cfg["max_time_inactive_ms"] = rd_u32(req, 3)
            cfg["threshold_flow"] = rd_u32(req, 7)
            cfg["pulse_volume_ul"] = rd_u32(req, 11)
            return ack()
        if cmd == 37:
            r = ack()
            b3 = req[3]
            cfg["flowmap_used"] = (b3 >> 4) & 1
            cfg["cam1_direction"] = -1 if sbyte(req[4]) < 0 else 1
            bug157 = self.kind == "CAN" and self.version == (1, 5, 7)
            new_addr = b3 if bug157 else (b3 & 15)   # CAN 1.5.7: address takes the flowmap bit too
            if new_addr:
                cfg["address"] = new_addr
            return r
        if cmd == 38:
            self.saved = json.loads(json.dumps(cfg))
            return ack()
        if cmd == 39:
            for k in self.c:
                self.c[k] = 0.0
            self.last_write = {"cmd": name, "time": time.time()}
            return None
        if cmd == 40:
            for k in ("fromstart_high_ul", "fromstart_low_ul", "worktime_fromstart_high_ms",
                      "worktime_fromstart_low_ms", "worktime_fromstart_error_ms",
                      "cam1_fromstart_forward_ul", "cam2_fromstart_forward_ul"):
                self.c[k] = 0.0
            return ack()
        if cmd == 42:
            cfg["can_timeout_ms"] = rd_u32(req, 3)
            return ack()
        if cmd == 44:
            self.c["total_high_ul"] = 0.0
            self.c["total_low_ul"] = rd_s32(req, 3) * 10000.0
            self.c["worktime_total_high_ms"] = self.c["worktime_total_error_ms"] = 0.0
            self.c["worktime_total_low_ms"] = rd_s32(req, 7) * 60000.0
            self.last_write = {"cmd": name, "time": time.time()}
            return None
        if cmd == 45:
            cfg["second_drp_addr"] = req[3] & 15
            return ack()
        if cmd == 46:
            if not self.has_version((1, 5, 8)):
                return None
            r = ack()
            if req[3]:
                cfg["address"] = req[3]
            return r
        if cmd == 47:
            b3, b4 = req[3], req[4]
            if self.double and b3 in (0x01, 0xFF):      # SetFlagsV2(device, direction1, direction2)
                cfg["cam2_direction"] = -1 if sbyte(b3) < 0 else 1
            else:                                       # SetFlagsV2(device, direction, flowmapToUse)
                cfg["flowmap_used"] = (b3 >> 4) & 1
            if b4:
                cfg["cam1_direction"] = -1 if sbyte(b4) < 0 else 1
            return ack()
        if cmd == 64:
            if req[3] & 15:                              # 0 (DCAM_MODE.NONE) = read
                cfg["dcam_mode"] = req[3] & 15
                self.last_write = {"cmd": name, "time": time.time()}
            return resp(bytes([cfg["dcam_mode"]]))
        if cmd == 65:
            return resp(s32(self.c["cam1_fromstart_forward_ul"]), s32(self.c["cam2_fromstart_forward_ul"]))
        if cmd == 66:
            return resp(s32(round(self.cam_calibrated_flow(self.cam1, cfg["cam1_direction"]) * 1000)),
                        s32(round(self.cam_calibrated_flow(self.cam2, cfg["cam2_direction"]) * 1000)))
        if cmd == 67:
            return resp(b"".join(u16(v) for v in cfg["volume_correction"]))
        if cmd == 68:
            cfg["volume_correction"] = [int.from_bytes(req[3 + 2 * i:5 + 2 * i], "little") for i in range(6)]
            return ack()
        return None

    def handle_lls(self, req, addr):
        """LLS 0x31/0x06 on the DRP addresses: [0x3E][addr][0x06][s8 temp][u16 level][u16 freq][crc]."""
        self.requests["LLS_0x06"] = self.requests.get("LLS_0x06", 0) + 1
        if addr == self.address:
            level = int(self.total_ul() / 1e6)               # litres counted
        else:
            level = int(round(abs(self.calibrated_flow()) * 10))  # flow, 0.1 L/h
        freq = int(abs(self.cam1.flow) * 10)
        return with_crc(bytes([ALT_RESPONCE_HEADER, addr, 0x06, 25]) + u16(level) + u16(freq))

    def reboot(self, now):
        self.config = json.loads(json.dumps(self.saved))
        self.reboot_until = now + REBOOT_SECONDS
        self.minute_start = None
        self.reboots += 1

    def power_cycle(self, now):
        self.can_mode = False
        self.reboot(now)


# ---------------------------------------------------------------- the bus (pty) and the main loop
class Bus:
    def __init__(self, args, devices):
        self.args = args
        self.devices = devices
        self.verbose = args.verbose
        self.buf = b""
        self.last_rx = 0.0
        self.realtime = None        # (device, cam, until, last_byte)
        self.state_dirty = True
        self.last_state_write = 0.0
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        self.pty_name = os.ttyname(self.slave)
        self.link = args.link or f"/dev/ttyUSB{args.number}"
        self.link_made = False

    def log(self, text):
        if self.verbose:
            print(text, flush=True)

    def make_link(self):
        try:
            st = os.lstat(self.link)
            if stat.S_ISLNK(st.st_mode):
                os.unlink(self.link)
            else:
                sys.exit(f"{self.link} exists and is not a link; choose another -n/--link")
        except FileNotFoundError:
            pass
        os.symlink(self.pty_name, self.link)
        os.chmod(self.pty_name, 0o666)
        self.link_made = True

    def remove_link(self):
        if self.link_made:
            try:
                if os.path.islink(self.link) and os.readlink(self.link) == self.pty_name:
                    os.unlink(self.link)
            except OSError:
                pass
            self.link_made = False

    def write(self, data):
        try:
            os.write(self.master, data)
        except OSError as e:
            self.log(f"write failed: {e}")

    # ---- realtime stream
    def start_realtime(self, device, cam, now):
        self.realtime = [device, cam, now + REALTIME_SECONDS, None]
        self.log(f"addr {device.address}: realtime stream for {REALTIME_SECONDS:.0f} s")

    def realtime_step(self, now):
        device, cam, until, last = self.realtime
        if now >= until:
            self.realtime = None
            self.buf = b""
            self.log(f"addr {device.address}: realtime stream ended")
            return
        for d in self.devices:
            d.update(now)
        p = cam.phase() * 3
        s = int(p) % 3
        b = CAM1_BITS[s] if (p - int(p)) < 0.5 else 0   # the stream byte uses the camera-F bit positions
        if b != last:
            self.write(bytes([b]))
            self.realtime[3] = b

    # ---- requests
    def feed(self, data, now):
        if self.buf and now - self.last_rx > 0.2:
            self.buf = b""
        self.last_rx = now
        self.buf += data
        while self.buf:
            if self.buf[0] not in (REQUEST_HEADER, ALT_REQUEST_HEADER):
                self.buf = self.buf[1:]
                continue
            if len(self.buf) < 4:
                return
            cmd = self.buf[2]
            if self.buf[0] == ALT_REQUEST_HEADER:
                n = 4
            else:
                n = REQUEST_LEN.get(cmd, 4)
            if len(self.buf) < n:
                return
            frame = self.buf[:n]
            if lls_crc(frame[:-1]) != frame[-1]:
                self.log(f"bad CRC or length: {frame.hex(' ')}")
                self.buf = self.buf[1:]
                continue
            self.buf = self.buf[n:]
            self.request(frame, now)

    def request(self, req, now):
        if self.realtime is not None:
            self.log(f"ignored during realtime stream: {req.hex(' ')}")
            return
        for d in self.devices:
            d.update(now)
        addr, cmd = req[1], req[2]
        name = CMD.get(cmd, f"CMD_{cmd}")
        replies = []
        handled = False
        if req[0] == ALT_REQUEST_HEADER:
            if cmd == 0x06:
                for d in self.devices:
                    if d.drp and d.answers(now) and (addr == d.address
                                                     or (d.config["second_drp_addr"] and addr == d.config["second_drp_addr"])):
                        replies.append(d.handle_lls(req, addr))
                        handled = True
            name = "LLS_0x06" if cmd == 0x06 else f"LLS_{cmd:#04x}"
        else:
            for d in self.devices:
                if d.address == addr and d.answers(now):
                    handled = True
                    r = d.handle(req, self, now)
                    if r is not None:
                        replies.append(r)
                    if cmd in WRITE_CMDS or (cmd == 64 and req[3] & 15):
                        self.state_dirty = True
        out = b"".join(replies)   # several devices on one address collide: the bytes come together
        if out:
            self.write(out)
        if self.verbose:
            if not handled:
                self.log(f"addr {addr:3d} {name:32s} {len(req):2d} B -> no device")
            else:
                self.log(f"addr {addr:3d} {name:32s} {len(req):2d} B -> " +
                         (f"{len(out)} B {out.hex(' ')}" if out else "no answer"))
        if self.state_dirty:
            self.write_state(now)

    # ---- state
    def state(self, now):
        devs = []
        for d in self.devices:
            j = d.to_json(now)
            j["realtime"] = self.realtime is not None and self.realtime[0] is d
            devs.append(j)
        return {"port": self.link, "pty": self.pty_name, "time": time.time(), "devices": devs}

    def write_state(self, now):
        self.state_dirty = False
        self.last_state_write = now
        path = self.args.state_file
        if not path:
            return
        tmp = path + ".tmp"
        with open(tmp, "w") as f:
            json.dump(self.state(now), f, indent=1)
        os.replace(tmp, path)

    # ---- control
    def control(self, line, now):
        words = line.split()
        if not words:
            return
        op = words[0].lower()
        try:
            if op == "quit":
                raise SystemExit(0)
            if op == "state":
                for d in self.devices:
                    d.update(now)
                print(json.dumps(self.state(now)), flush=True)
                self.write_state(now)
                return
            target = words[1]
            devs = [d for d in self.devices if target == "all" or d.address == int(target)]
            if not devs:
                print(f"no device at {target}", flush=True)
                return
            for d in devs:
                d.update(now)
                if op == "mute":
                    d.muted_until = now + float(words[2]) if len(words) > 2 else float("inf")
                elif op == "unmute":
                    d.muted_until = None
                elif op == "flow":
                    d.cam1.flow = float(words[2])
                    if len(words) > 3 and d.double:
                        d.cam2.flow = float(words[3])
                elif op == "power":
                    d.power_cycle(now)
                elif op == "rfid":
                    d.rfid = int(words[2])
                elif op == "drp":
                    d.drp = words[2].lower() in ("on", "1", "true")
                else:
                    print(f"unknown command: {line}", flush=True)
                    return
            print(f"ok: {line}", flush=True)
            self.write_state(now)
        except (IndexError, ValueError):
            print(f"bad command: {line}", flush=True)


def parse_device(spec, index, args):
    parts = spec.split(":")
    if len(parts) < 3:
        raise SystemExit(f"bad --device {spec!r}: ADDRESS:FIRMWARE:SERIAL[:key=value,...]")
    opts = {}
    if len(parts) > 3 and parts[3]:
        for kv in parts[3].split(","):
            k, _, v = kv.partition("=")
            opts[k.strip()] = v.strip()
    return Device(index, int(parts[0]), parts[1], parts[2], opts, args.flow, args.flow2, not args.no_drp)


def main():
    ap = argparse.ArgumentParser(description="Stand-in for F2 fuel flowmeters on an RS-485 bus (pty).")
    ap.add_argument("-n", "--number", type=int, default=9, help="N of the /dev/ttyUSB<N> link (default 9)")
    ap.add_argument("--link", help="full path of the link instead of /dev/ttyUSB<N>")
    ap.add_argument("--device", action="append", default=[],
                    help="ADDRESS:FIRMWARE:SERIAL[:flow=..,flow2=..,pcb=..,rfid=..,drp=0|1,clock=..,sensors=3|2] (repeatable)")
    ap.add_argument("--flow", type=float, default=40.0, help="default flow of camera 1, L/h (default 40)")
    ap.add_argument("--flow2", type=float, default=30.0, help="default flow of camera 2 (DCAN), L/h (default 30)")
    ap.add_argument("--no-drp", action="store_true", help="DRP simulation off (no LLS 0x31 answers)")
    ap.add_argument("--state-file", help="write the state as JSON here")
    ap.add_argument("--control", help="FIFO for control lines (made if missing)")
    ap.add_argument("--seed", type=int, default=1, help="random seed of the impulse-time jitter")
    ap.add_argument("-v", "--verbose", action="store_true", help="print a line per request")
    args = ap.parse_args()
    random.seed(args.seed)

    specs = args.device or ["3:RS_1.5.9:RS0000301", "5:CAN_1.5.9:1234567", "7:DCAN_1.5.9:7654321"]
    devices = [parse_device(s, i, args) for i, s in enumerate(specs)]
    bus = Bus(args, devices)

    def stop(signum, frame):
        raise SystemExit(0)

    for s in (signal.SIGTERM, signal.SIGINT, signal.SIGHUP):
        signal.signal(s, stop)

    ctl_fd = None
    ctl_keep = None
    try:
        bus.make_link()
        if args.control:
            if not os.path.exists(args.control):
                os.mkfifo(args.control)
            ctl_fd = os.open(args.control, os.O_RDONLY | os.O_NONBLOCK)
            if stat.S_ISFIFO(os.fstat(ctl_fd).st_mode):
                ctl_keep = os.open(args.control, os.O_WRONLY)   # keeps the FIFO from reporting EOF
        print(f"F2 stand-in: {bus.link} -> {bus.pty_name}; devices: " +
              ", ".join(f"{d.address}:{d.firmware}:{d.config['serial']}" for d in devices), flush=True)
        bus.write_state(time.monotonic())

        stdin_fd = sys.stdin.fileno() if sys.stdin and not sys.stdin.closed else None
        if stdin_fd is not None and os.isatty(stdin_fd) and os.tcgetpgrp(stdin_fd) != os.getpgrp():
            stdin_fd = None   # started in the background of a terminal: reading would stop us (SIGTTIN)
        inputs = {bus.master: b""}
        if stdin_fd is not None:
            inputs[stdin_fd] = b""
        if ctl_fd is not None:
            inputs[ctl_fd] = b""
        while True:
            timeout = 0.003 if bus.realtime is not None else 0.25
            try:
                ready, _, _ = select.select(list(inputs), [], [], timeout)
            except InterruptedError:
                continue
            now = time.monotonic()
            for fd in ready:
                try:
                    data = os.read(fd, 4096)
                except BlockingIOError:
                    continue
                except OSError as e:
                    if e.errno == errno.EIO:
                        continue
                    raise
                if fd == bus.master:
                    bus.feed(data, now)
                    continue
                if not data:
                    del inputs[fd]
                    continue
                inputs[fd] += data
                while b"\n" in inputs[fd]:
                    line, inputs[fd] = inputs[fd].split(b"\n", 1)
                    bus.control(line.decode(errors="replace").strip(), now)
            if bus.realtime is not None:
                bus.realtime_step(now)
            if now - bus.last_state_write >= 1.0:
                for d in devices:
                    d.update(now)
                bus.write_state(now)
    finally:
        bus.remove_link()
        for fd in (ctl_fd, ctl_keep):
            if fd is not None:
                os.close(fd)


if __name__ == "__main__":
    main()
