using ProtoBuf;
using SaveData;

/// <summary>
/// Base of every file that FileFunctions writes and reads: the shared save (General) and the
/// campaign saves (Campaign). FileFunctions stamps CompabilityVersion on each write and names a
/// freshly created save after its file; both travel inside the file, so a save that is read back
/// (also from a cloud pack) knows its own file name.
/// FileFunctions builds its own RuntimeTypeModel and lets it add types from these attributes, so
/// the subtypes are declared here with ProtoInclude.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(General))]
[ProtoInclude(101, typeof(SaveData.Campaign))]
public abstract class SaveFile
{
	/// <summary>
	/// The file name under the persistent data path, e.g. "shared.sav" or "slot-0.sav".
	/// </summary>
	[ProtoMember(1)]
	public string fileName;

	/// <summary>
	/// The save format number; 0 for a save that was never written.
	/// </summary>
	[ProtoMember(2)]
	public int CompabilityVersion;
}
