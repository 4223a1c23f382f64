#!/usr/bin/env python3
# PALCKIT 代替（スタンドイン）: PALCKIT 装置（アルコールセンサー＋IDカードリーダライタ）の代わりに
# 疑似端末を開き、そのパスを引数のパスにリンクして SERIAL.cs と同じフレームに応答する。
# フレーム: STX CMD LEN DATA SUM ETX（SUM = CMD+LEN+DATA の下位8ビット）、応答は ACK(0x06)/NAK(0x15)。
# 標準入力のコマンド:
#   card UID [B0 B1 B2 B3]  UID（16進）のカードをかざす（ブロック0 を16進4バイトで指定可）
#   nocard                  カードを離す
#   alc 0.20                次の呼気のアルコール濃度のピーク（mg/L）
#   tempfault               次の呼気を温度異常にする
#   reset                   センサーリセット（空気清浄から）
#   mute [41 52 ...]        指定した要求（CMD 16進）に応答しない（引数なしで解除）
import os, select, sys, time, tty

CORRECTION = 200        # 補正値（測定値 mg/L = data / 補正値 * 0.4）
CLEAN_SEC = 2.0         # リセット・起動後の空気清浄時間
RISE, HOLD, FALL = 1.0, 2.0, 3.0   # 呼気の立上り・保持・立下り（秒）

cards = {}              # UID -> {ブロック番号: 4バイト}
card = None             # かざしているカードの UID
muted = set()           # 応答しない要求の CMD
state = {"clean_until": time.time() + CLEAN_SEC, "peak": 0.0, "fault": False,
         "armed": False, "blow_start": None, "blow_peak": 0.0}


def reset():
    state["clean_until"] = time.time() + CLEAN_SEC
    state["blow_start"] = None


def reading(now):
    """呼気開始からの経過時間に応じた濃度（mg/L）"""
    if state["blow_start"] is None:
        return 0.0
    t, p = now - state["blow_start"], state["blow_peak"]
    if t < RISE:
        return p * t / RISE
    if t < RISE + HOLD:
        return p
    if t < RISE + HOLD + FALL:
        return p * (RISE + HOLD + FALL - t) / FALL
    state["blow_start"] = None
    return 0.0


def answer(cmd, data):
    """要求に対する応答 (ACK/NAK, データ)、応答しない要求は None"""
    now = time.time()
    cleaning = now < state["clean_until"]
    if cmd in muted:
        return None
    if cmd == 0x5A:                             # センサーリセット
        reset()
        return None
    if cmd == 0x41:                             # 昇温状況（補正値）、次の呼気を受け付ける
        state["armed"] = True
        return 0x06, [CORRECTION]
    if cmd == 0x52:                             # センサー状態（空気清浄中は T/S）
        return 0x06, [0x11 if cleaning else 0x00]
    if cmd == 0x43:                             # ステータス・測定値
        if cleaning:
            return 0x15, []
        if state["armed"]:
            state["armed"] = False
            if state["fault"]:
                state["fault"] = False
                return 0x06, [255]
            state["blow_start"], state["blow_peak"] = now, state["peak"]
            state["peak"] = 0.0
        return 0x06, [min(254, int(round(reading(now) * CORRECTION / 0.4)))]
    if card is None:
        return 0x15, []
    blocks = cards[card]
    if cmd == 0x49:                             # UID 読込
        return 0x06, list(bytes.fromhex(card))
    if cmd == 0x42 and len(data) == 1:          # ブロック読込
        return 0x06, blocks.get(data[0], [0, 0, 0, 0])
    if cmd == 0x57 and len(data) == 5:          # ブロック書込
        blocks[data[0]] = list(data[1:])
        return 0x06, []
    return 0x15, []


def frame(cmd, data):
    return bytes([0x02, cmd, len(data)] + data + [(cmd + len(data) + sum(data)) & 0xFF, 0x03])


def command(line):
    global card
    w = line.split()
    if not w:
        return
    if w[0] == "card" and len(w) in (2, 6):
        card = w[1].upper()
        blocks = cards.setdefault(card, {})
        if len(w) == 6:
            blocks[0] = [int(x, 16) for x in w[2:]]
    elif w[0] == "nocard":
        card = None
    elif w[0] == "alc" and len(w) == 2:
        state["peak"] = float(w[1])
    elif w[0] == "tempfault":
        state["fault"] = True
    elif w[0] == "reset":
        reset()
    elif w[0] == "mute":
        muted.clear()
        muted.update(int(x, 16) for x in w[1:])
    else:
        print("? card UID [B0 B1 B2 B3] | nocard | alc MG_L | tempfault | reset | mute [CMD ...]", flush=True)
        return
    print("ok", flush=True)


def main():
    link = sys.argv[1]
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("PALCKIT stand-in on " + link, flush=True)
    buf, inp = b"", b""
    try:
        while True:
            r, _, _ = select.select([0, master], [], [])
            if 0 in r:
                data = os.read(0, 1024)
                if not data:
                    break
                inp += data
                while b"\n" in inp:
                    line, inp = inp.split(b"\n", 1)
                    command(line.decode())
            if master in r:
                buf += os.read(master, 1024)
                while True:
                    i = buf.find(b"\x02")
                    if i < 0:
                        buf = b""
                        break
                    buf = buf[i:]
                    if len(buf) < 5 or len(buf) < buf[2] + 5:
                        break
                    n = buf[2]
                    body, buf = buf[:n + 5], buf[n + 5:]
                    if body[3 + n] != sum(body[1:3 + n]) & 0xFF or body[4 + n] != 0x03:
                        buf = body[1:] + buf
                        continue
                    a = answer(body[1], list(body[3:3 + n]))
                    if a:
                        os.write(master, frame(*a))
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
