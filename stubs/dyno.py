#!/usr/bin/env python3
# Stand-in for the rolling road (dyno): it sends the dyno's JSON packets over UDP to 127.0.0.1 (port 8001, as Main
# listens) a few times a second until stopped. The values come from a small roller model that loops through a hold at
# low speed, a full-throttle run-up and a braked run-down. Keys as VelroTroLiveDataManager.ProcessDynoDataPacket reads
# them: ES roller speed (RPM), ED demand (RPM), EL load cell (kg), EC brake current (A), ETS roller torque (Nm),
# ETA acceleration torque (Nm), EAR roller acceleration (rad/s^2), CI control input (A), CO control output (V),
# Time (s since start).
#
# usage: python3 stubs/dyno.py [--port N]

import argparse
import json
import math
import socket
import time

INERTIA = 18.0          # roller and wheel inertia, kg m^2
ARM = 0.5               # load cell arm, m
BRAKE_NM_PER_AMP = 30.0  # eddy-current brake torque per amp at speed, Nm/A
LOW_RPM = 400.0
HIGH_RPM = 2400.0
HOLD_SECONDS = 3.0
SEND_INTERVAL = 0.2     # five packets a second
STEP = 0.01             # model time step, s


def engine_torque(rpm, throttle):
    # torque at the roller: a broad curve peaking mid-range, scaled by throttle
    x = (rpm - 1500.0) / 1100.0
    return throttle * 520.0 * (1.0 - 0.45 * x * x) + (1.0 - throttle) * -25.0


class Roller:
    def __init__(self):
        self.omega = LOW_RPM * math.pi / 30.0
        self.phase = "hold"
        self.phase_time = 0.0
        self.throttle = 0.15
        self.control_out = 0.0      # V, 0..5 to the brake amplifier
        self.brake_current = 0.0    # A, follows control_out with a lag
        self.integral = 0.0
        self.accel = 0.0
        self.brake_torque = 0.0

    def rpm(self):
        return self.omega * 30.0 / math.pi

    def demand(self):
        if self.phase == "hold":
            return LOW_RPM
        if self.phase == "run-up":
            return HIGH_RPM
        return max(LOW_RPM, HIGH_RPM - 250.0 * self.phase_time)

    def step(self, dt):
        self.phase_time += dt
        rpm = self.rpm()
        if self.phase == "hold":
            self.throttle = 0.15
            if self.phase_time >= HOLD_SECONDS:
                self.phase, self.phase_time = "run-up", 0.0
        elif self.phase == "run-up":
            self.throttle = min(1.0, self.throttle + 2.0 * dt)
            if rpm >= HIGH_RPM:
                self.phase, self.phase_time = "run-down", 0.0
        else:
            self.throttle = max(0.0, self.throttle - 3.0 * dt)
            if rpm <= LOW_RPM + 5.0:
                self.phase, self.phase_time, self.integral = "hold", 0.0, 0.0

        # speed controller: the brake holds the demand when the engine is faster than it
        error = rpm - self.demand()
        if self.phase == "run-up":
            target = 0.0
            self.integral = 0.0
        else:
            self.integral = min(5.0, max(0.0, self.integral + 0.004 * error * dt))
            target = 0.01 * error + self.integral
        self.control_out = min(5.0, max(0.0, target))
        self.brake_current += (self.control_out * 10.0 - self.brake_current) * min(1.0, dt / 0.15)

        self.brake_torque = BRAKE_NM_PER_AMP * self.brake_current * min(1.0, rpm / 300.0)
        friction = 8.0 + 0.01 * rpm
        drive = engine_torque(rpm, self.throttle)
        self.accel = (drive - self.brake_torque - friction) / INERTIA
        self.omega = max(0.0, self.omega + self.accel * dt)

    def packet(self, elapsed):
        accel_torque = INERTIA * self.accel
        return {
            "ES": round(self.rpm(), 1),
            "ED": round(self.demand(), 1),
            "EL": round(self.brake_torque / ARM / 9.81, 2),
            "EC": round(self.brake_current, 2),
            "ETS": round(accel_torque + self.brake_torque, 2),
            "ETA": round(accel_torque, 2),
            "EAR": round(self.accel, 3),
            "CI": round(self.throttle * 10.0, 2),
            "CO": round(self.control_out, 3),
            "Time": round(elapsed, 2),
        }


def main():
    parser = argparse.ArgumentParser(description="Rolling road (dyno) stand-in: sends JSON packets to 127.0.0.1 over UDP.")
    parser.add_argument("--port", type=int, default=8001, help="UDP port the tuner listens on (default 8001)")
    args = parser.parse_args()

    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    roller = Roller()
    start = time.monotonic()
    model_time = 0.0
    try:
        while True:
            elapsed = time.monotonic() - start
            while model_time < elapsed:
                roller.step(STEP)
                model_time += STEP
            sock.sendto(json.dumps(roller.packet(elapsed)).encode("utf-8"), ("127.0.0.1", args.port))
            time.sleep(SEND_INTERVAL)
    except KeyboardInterrupt:
        pass
    finally:
        sock.close()


if __name__ == "__main__":
    main()
