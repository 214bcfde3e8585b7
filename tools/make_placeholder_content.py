#!/usr/bin/env python3
"""Writes the game's placeholder content as built MonoGame .xnb files (DesktopGL platform).

No art or sound ships with the game. Every asset the code loads gets a plain stand-in:
textures are fully opaque white images of the size the code needs (a draw shows as a tinted
rectangle), sound effects are short silences, songs point at one silent Ogg Vorbis file, and
DebugFont is a SpriteFont of blank cells.

Run from the repository root:  python3 tools/make_placeholder_content.py
Needs oggenc (Debian: vorbis-tools) for the silent song.
"""
import io
import os
import struct
import subprocess
import tempfile
import wave

CONTENT = os.path.join("TelraNixBastille", "Content")

# name -> (width, height)
TEXTURES = {
    "Graphics/Sprites": (256, 256),
    "Graphics/Creatures": (160, 144),
    "Graphics/Particles": (240, 192),
    "Graphics/Buttons": (256, 16),
    "Graphics/Vinque": (16 * 8, 14 * 8),      # 16 x 14 glyph cells of 8 x 8: characters 32-255
    "Graphics/TinyFont": (16 * 4, 14 * 6),    # the same cells at 4 x 6
    "Graphics/EscapeGoatLogoNew_reduced": (300, 142),
    "MTB_Logo": (120, 50),
}
TILESETS = ["Prison", "BakedEarth", "GreenCavern", "Amethyst", "CrimsonPit", "GrayStone",
            "FrostCavern", "BlueEarth", "CityOfGold", "Overgrowth", "JadeTemple"]
for tileset in TILESETS:
    TEXTURES["Graphics/Tilesets/" + tileset] = (256, 48)

SOUND_EFFECTS = ["tap", "ArcConnect", "ArcDisconnect", "BoneRattle", "DoorOpen2", "Explosion1", "FireShot",
                 "Jump", "Land", "PlankUp", "PlankDown", "Razz", "RockThud4", "StoneMoveStart", "StoneMoveEnd",
                 "ItemGet", "Die", "Warp", "Recall", "Dash", "Boing", "Squeak", "click_in", "click_out",
                 "cursor_select", "cursor_move5", "gamestart", "tablet", "sheepwake", "skull", "PowerOn1",
                 "PowerOff1", "Woodbreak", "TelraNixLogo", "TSK1_Machine_Gears_Loop10", "MagicHat", "KeyPickup",
                 "Keystab", "ElevatorStop2", "ElevatorStop1", "timer_reset", "timer_start", "mousey", "Saw_LP"]
SONGS = ["HubRoyalty_Master", "Title_Distant_Master", "BGM_Entryway_Master", "BGM_Machine_Master",
         "Interlude_SlumberingSheep", "BGM_NewSurroundings", "Walkaround_Master", "SecretGears_Master",
         "Credits_Master"]
SILENT_SONG = "Silence.ogg"


def seven_bit(value):
    out = bytearray()
    while value >= 0x80:
        out.append((value & 0x7F) | 0x80)
        value >>= 7
    out.append(value)
    return bytes(out)


def string(text):
    data = text.encode("utf-8")
    return seven_bit(len(data)) + data


def xnb(readers, body):
    """An uncompressed DesktopGL .xnb holding one object whose first reader is readers[0]."""
    content = seven_bit(len(readers))
    for reader in readers:
        content += string(reader) + struct.pack("<i", 0)
    content += seven_bit(0) + body
    return b"XNB" + b"d" + bytes([5, 0]) + struct.pack("<I", 10 + len(content)) + content


def texture_body(width, height):
    pixels = b"\xff" * (width * height * 4)
    return struct.pack("<iiii", 0, width, height, 1) + struct.pack("<i", len(pixels)) + pixels


def write(name, data):
    path = os.path.join(CONTENT, *name.split("/")) + ".xnb"
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def silent_wave(seconds, rate=22050):
    buffer = io.BytesIO()
    with wave.open(buffer, "wb") as w:
        w.setnchannels(1)
        w.setsampwidth(2)
        w.setframerate(rate)
        w.writeframes(b"\0\0" * int(seconds * rate))
    return buffer.getvalue()


def main():
    texture_reader = "Microsoft.Xna.Framework.Content.Texture2DReader"
    for name, (width, height) in TEXTURES.items():
        write(name, xnb([texture_reader], seven_bit(1) + texture_body(width, height)))

    # DebugFont: a SpriteFont of blank 8 x 8 cells for characters 32-126.
    chars = [chr(c) for c in range(32, 127)]
    rect_list = "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]"
    char_list = "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, System.Private.CoreLib]]"
    vector_list = "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]"
    readers = ["Microsoft.Xna.Framework.Content.SpriteFontReader", texture_reader, rect_list,
               "Microsoft.Xna.Framework.Content.RectangleReader", char_list,
               "Microsoft.Xna.Framework.Content.CharReader", vector_list,
               "Microsoft.Xna.Framework.Content.Vector3Reader"]
    columns = 16
    rows = (len(chars) + columns - 1) // columns
    glyphs = b"".join(struct.pack("<iiii", i % columns * 8, i // columns * 8, 8, 8) for i in range(len(chars)))
    cropping = struct.pack("<iiii", 0, 0, 8, 8) * len(chars)
    body = seven_bit(1)
    body += seven_bit(2) + texture_body(columns * 8, rows * 8)
    body += seven_bit(3) + struct.pack("<i", len(chars)) + glyphs
    body += seven_bit(3) + struct.pack("<i", len(chars)) + cropping
    body += seven_bit(5) + struct.pack("<i", len(chars)) + "".join(chars).encode("utf-8")
    body += struct.pack("<if", 10, 0.0)
    body += seven_bit(7) + struct.pack("<i", len(chars)) + struct.pack("<fff", 0, 8, 0) * len(chars)
    body += b"\0"  # no default character
    write("DebugFont", xnb(readers, body))

    # Sound effects: a tenth of a second of silence, 16-bit mono PCM.
    pcm = silent_wave(0.1)[44:]
    wave_format = struct.pack("<HHIIHHH", 1, 1, 22050, 44100, 2, 16, 0)
    sound = struct.pack("<i", len(wave_format)) + wave_format + struct.pack("<i", len(pcm)) + pcm
    sound += struct.pack("<iii", 0, len(pcm) // 2, 100)
    for name in SOUND_EFFECTS:
        write("Audio/Sfx/" + name, xnb(["Microsoft.Xna.Framework.Content.SoundEffectReader"], seven_bit(1) + sound))

    # Songs: each points at one second of silence in Ogg Vorbis.
    music = os.path.join(CONTENT, "Audio", "Music")
    os.makedirs(music, exist_ok=True)
    with tempfile.NamedTemporaryFile(suffix=".wav") as wav:
        wav.write(silent_wave(1.0))
        wav.flush()
        subprocess.run(["oggenc", "-Q", "-o", os.path.join(music, SILENT_SONG), wav.name], check=True)
    song_readers = ["Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader"]
    for name in SONGS:
        body = seven_bit(1) + string(SILENT_SONG) + seven_bit(2) + struct.pack("<i", 1000)
        write("Audio/Music/" + name, xnb(song_readers, body))


if __name__ == "__main__":
    main()
