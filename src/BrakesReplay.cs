using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One run's recording: the player vehicle's place at each step of the run, the distance reached, and
/// the world it was driven in (seed and rules hashes), so the run can be watched or raced again.
/// </summary>
public class BrakesReplay
{
	const ushort SAVE_FILE_VERSION = 1;

	public struct Frame
	{
		public float time;
		public Vector3 position;
		public Quaternion rotation;
	}

	public float distance;
	public WorldBuilderRecordingInfo worldInfo = new WorldBuilderRecordingInfo();
	public readonly List<Frame> frames = new List<Frame>();

	/// <summary>True for a replay that came from the replay server rather than from this device.</summary>
	public bool WasDownloaded { get; private set; }

	public void AddFrame(float time, Vector3 position, Quaternion rotation)
	{
		frames.Add(new Frame { time = time, position = position, rotation = rotation });
	}

	/// <summary>
	/// The last frame at or before the time; false when there is none.
	/// </summary>
	public bool GetFrame(float time, out Frame frame)
	{
		frame = default(Frame);
		int i = frames.FindLastIndex(f => f.time <= time);
		if (i < 0)
			return false;
		frame = frames[i];
		return true;
	}

	public byte[] SaveDataToMemory()
	{
		using (var stream = new MemoryStream())
		using (var bin = new BinaryWriter(stream))
		{
			bin.Write(SAVE_FILE_VERSION);
			bin.Write(distance);
			worldInfo.Write(bin);
			bin.Write(frames.Count);
			foreach (Frame f in frames)
			{
				bin.Write(f.time);
				bin.Write(f.position.x); bin.Write(f.position.y); bin.Write(f.position.z);
				bin.Write(f.rotation.x); bin.Write(f.rotation.y); bin.Write(f.rotation.z); bin.Write(f.rotation.w);
			}
			bin.Flush();
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Reads a replay that SaveDataToMemory wrote, as downloaded from the replay server.
	/// </summary>
	public static BrakesReplay LoadFromMemory(byte[] data)
	{
		var replay = new BrakesReplay { WasDownloaded = true };
		using (var bin = new BinaryReader(new MemoryStream(data)))
		{
			if (bin.ReadUInt16() != SAVE_FILE_VERSION)
				return null;
			replay.distance = bin.ReadSingle();
			replay.worldInfo.Read(bin);
			int count = bin.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				float t = bin.ReadSingle();
				var position = new Vector3(bin.ReadSingle(), bin.ReadSingle(), bin.ReadSingle());
				replay.AddFrame(t, position, new Quaternion(bin.ReadSingle(), bin.ReadSingle(), bin.ReadSingle(), bin.ReadSingle()));
			}
		}
		return replay;
	}
}
