/*
 * Saves game objects as protobuf-net data encrypted with Rijndael under Unity's persistent data
 * folder, reads them back, and bundles several such files into one stream and out again.
 * InitCrypto must run first, because every write, read and unpack builds its cipher from the key
 * and vector it stores. All serialization goes through one shared RuntimeTypeModel built in the
 * static constructor. Writes go to a temp file that is then copied over the target, and reads
 * return a fresh object when the file or its folder is missing. Packing copies each file's
 * still-encrypted bytes after a header, and unpacking decrypts the first entry as General and the
 * rest as campaigns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ProtoBuf.Meta;
using ProtoBuf;
using UnityEngine;
using SaveData;

public static class FileFunctions
{
    #region Private members
    /// <summary>
    /// Header string that PackFileCollection writes first and UnpackFileCollection must read back
    /// exactly; changing it makes every earlier bundle fail as StreamCorrupt.
    /// </summary>
    private const string GameName = "kopp2 save";
    private static byte[] cryptoKey;
    private static byte[] cryptoVector;
    private static RuntimeTypeModel model;
    #endregion

    static FileFunctions()
    {
        // One model serves all calls; AutoCompile is off, and zero-valued members are not treated
        // as implicit defaults.
        model = TypeModel.Create();
        model.AutoCompile = false;
        model.UseImplicitZeroDefaults = false;
    }


    /// <summary>
    /// Stores the arrays as given; call this before any read, write or unpack, since each builds
    /// its encryptor or decryptor from these two fields.
    /// </summary>
    public static void InitCrypto(byte[] key, byte[] vector)
    {
        cryptoKey = key;
        cryptoVector = vector;
    }

    public static string FilePath(string filename)
    {
        // Joins with a forward slash, so "a.bin" becomes persistentDataPath + "/a.bin".
        return Application.persistentDataPath + "/" + filename;
    }

	public static void WriteToFile<T>(string filename, T contents) where T : SaveFile
    {
        string finalPath = FilePath(filename);
        string tempPath = FilePath("temp.bin");

        // Creates the folder of the temp file if it is missing, because FileMode.Create below
        // needs it to exist.
        DirectoryInfo directory = new DirectoryInfo(tempPath).Parent;
        if (!directory.Exists)
            directory.Create();

		// Stamped with 16, the same number PackFileCollection writes as the bundle version and
		// UnpackFileCollection accepts as its maximum, so these values go up together.
		contents.CompabilityVersion = 16;

        // 1. write serialized content into temp file
        FileInfo temp = new FileInfo(tempPath);
        // FileMode.Create truncates whatever temp.bin an earlier save left behind, since the file
        // is not deleted after copying.
        using (FileStream fs = temp.Open(FileMode.Create, FileAccess.Write, FileShare.None))
        {
            RijndaelManaged rm = new RijndaelManaged();
            ICryptoTransform transformer = rm.CreateEncryptor(cryptoKey, cryptoVector);
            // Serializing inside this using matters: disposing the CryptoStream writes the final
            // padded block before the file stream closes, so the temp file is complete before it
            // is copied.
            using (CryptoStream cs = new CryptoStream(fs, transformer, CryptoStreamMode.Write))
            {
               model.Serialize(cs, contents);
            }
        }

        // 2. overwrite actual save file with temp file's contents
        try {
            // The copy happens only after serialization finished, so a failure while serializing
            // leaves the existing save untouched.
            temp.CopyTo(finalPath, true);
        }
        catch (IOException ex) {
            // sometimes an IOException when trying to save? perform one more failsafe attempt to save
            Debug.LogError(ex.ToString());
            // One retry only; if this throws too, the IOException reaches the caller.
            temp.CopyTo(finalPath, true);
        }
	}

	public static T ReadFromFile<T>(string filename) where T : SaveFile, new()
    {
        // Default object with only fileName set, returned when the folder or file does not exist,
        // so a missing save yields an empty one instead of an error.
        System.Func<T> fallback = () =>
        {
            T savefile = new T();
            savefile.fileName = filename;
            return savefile;
        };

        try {
		    string filePath = FilePath(filename);
            DirectoryInfo directory = new DirectoryInfo(filePath).Parent;

            FileInfo file = new FileInfo(filePath);
            if (!directory.Exists)
                return fallback();
            if (!file.Exists)
                return fallback();

			RijndaelManaged rm = new RijndaelManaged();
			ICryptoTransform transformer = rm.CreateDecryptor(cryptoKey, cryptoVector);

			using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
			using (CryptoStream cs = new CryptoStream(fs, transformer, CryptoStreamMode.Read))
			{
				// A null instance makes the model create a new T; any open, decrypt or parse
				// failure goes to the catch, which logs and rethrows rather than using the
				// fallback.
				return (T)model.Deserialize(cs, null, typeof(T));
			}
        }
        catch (Exception ex) {
            Debug.LogError("Reading from file failed: " + ex);
            throw;
        }
	}

    /// <summary>
    /// Same steps as ReadFromFile, except the file is looked up in the given folder instead of
    /// persistentDataPath.
    /// </summary>
    public static T ReadFromWrongPath<T>(string filename, string path) where T : SaveFile, new()
    {
        System.Func<T> fallback = () =>
        {
            T savefile = new T();
            savefile.fileName = filename;
            return savefile;
        };

        try
        {
            string filePath = path + "/" + filename;
            DirectoryInfo directory = new DirectoryInfo(filePath).Parent;

            FileInfo file = new FileInfo(filePath);
            if (!directory.Exists)
                return fallback();
            if (!file.Exists)
                return fallback();

            RijndaelManaged rm = new RijndaelManaged();
            ICryptoTransform transformer = rm.CreateDecryptor(cryptoKey, cryptoVector);

            using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            using ( CryptoStream cs = new CryptoStream(fs, transformer, CryptoStreamMode.Read))
            {
                return (T)model.Deserialize(cs, null, typeof(T));
            }
        }
        catch (Exception ex) {
            Debug.LogError("Reading from file failed: " + ex);
            throw;
        }

    }

    /// <summary>
    /// A missing folder or file returns silently, and any exception is only logged, so callers get
    /// no exception from a delete.
    /// </summary>
    public static void DeleteFile(string filename)
    {
        try {
            string filePath = FilePath(filename);
            DirectoryInfo directory = new DirectoryInfo(filePath).Parent;

            FileInfo file = new FileInfo(filePath);
            if (!directory.Exists)
                return;
            if (!file.Exists)
                return;

            file.Delete();
        }
        catch(Exception ex) {
            Debug.LogError("Failed to delete file: " + ex);
        }
    }

    /// <summary>
    /// Same as DeleteFile, but in the given folder.
    /// </summary>
    public static void DeleteFileWithPath(string filename, string path)
    {
        try
        {
            string filePath = path + "/" + filename;
            DirectoryInfo directory = new DirectoryInfo(filePath).Parent;

            FileInfo file = new FileInfo(filePath);
            if (!directory.Exists)
                return;
            if (!file.Exists)
                return;

            file.Delete();
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to delete file: " + ex);
        }
    }

	/// <summary>
	/// Carries one ErrorCode, and Message returns its name, for example "NoFileFound".
	/// </summary>
	public class FileCollectionException : Exception
	{
        public enum ErrorCode {
            CantReadStream,
            CantWriteStream,
            SaveNewerThanGame,
            StreamCorrupt,
            FileLengthCorrupt,
            NoDirectoryFound,
			NoFileFound
        };

		/// <summary>
		/// Used on its own, this leaves errorCode at its default, CantReadStream, the first enum
		/// member.
		/// </summary>
		public FileCollectionException() { }
        public ErrorCode errorCode;
		public static FileCollectionException Create(ErrorCode eCode)
		{
            FileCollectionException exception = new FileCollectionException();
            exception.errorCode = eCode;
            return exception;
        }

        public override string Message
        {
            get
            {
                return errorCode.ToString();
            }
        }


    }


    /// <summary>
    /// Writes the header string (length-prefixed by BinaryWriter), version 16 and the file count as
    /// Int64, then for each file its length as Int64 followed by its raw, still-encrypted bytes.
    /// Two files of 32 and 48 bytes add 8+32+8+48 bytes after the header.
    /// </summary>
    public static void PackFileCollection(Stream oStream, List<string> filenames)
    {
        if (!oStream.CanWrite) {
            throw FileCollectionException.Create(FileCollectionException.ErrorCode.CantWriteStream);
        }

        BinaryWriter writer = new BinaryWriter(oStream, Encoding.UTF8);

        // Create File Header
        writer.Write(GameName);
        long fileVersion = 16L;
        writer.Write(fileVersion);
        writer.Write((long)filenames.Count);

        foreach (string filename in filenames)
        {
            string filePath = FilePath(filename);

            DirectoryInfo directory = new DirectoryInfo(filePath).Parent;
            FileInfo file = new FileInfo(filePath);
            // A missing entry throws partway through, after the header and any earlier files are
            // already in oStream.
            if (!directory.Exists) {
                throw FileCollectionException.Create(FileCollectionException.ErrorCode.NoDirectoryFound);
            }
            if (!file.Exists) {
				throw FileCollectionException.Create(FileCollectionException.ErrorCode.NoFileFound);
            }

            using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                writer.Write(fs.Length);

                Byte[] readBuffer = new Byte[4096];
                int bytesRead;
                while ((bytesRead = fs.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    writer.Write(readBuffer, 0, bytesRead);
                }
            }
        }
        // Closing the writer also closes oStream.
        writer.Close();
    }

    /// <summary>
    /// Reads the layout PackFileCollection writes; the first entry is always read as General and
    /// each later one as a campaign, so packing must list the General file first.
    /// </summary>
    public static SaveManager.SaveFileCollection UnpackFileCollection(Stream iStream)
    {
        if (!iStream.CanRead)
        {
            throw FileCollectionException.Create(FileCollectionException.ErrorCode.CantReadStream);
        }


        SaveManager.SaveFileCollection savefileCollection = new SaveManager.SaveFileCollection();
        savefileCollection.campaigns = new List<SaveData.Campaign>();

        BinaryReader reader = new BinaryReader(iStream, Encoding.UTF8);

        string fileHeader;
        try {
            fileHeader = reader.ReadString();
        }
        catch (Exception) {
            throw FileCollectionException.Create(FileCollectionException.ErrorCode.StreamCorrupt);
        }
        if (fileHeader != GameName)
        {
            throw FileCollectionException.Create(FileCollectionException.ErrorCode.StreamCorrupt);
        }
        long fileVersion = reader.ReadInt64();
        long maxFileVersion = 16L;
        if (fileVersion > maxFileVersion) {
            throw FileCollectionException.Create(FileCollectionException.ErrorCode.SaveNewerThanGame);
        }
        long filecount = reader.ReadInt64();
        // Only 1 to 4 entries pass: the General file plus up to three campaigns.
        if (filecount < 1 || filecount > 4) {
            throw FileCollectionException.Create(FileCollectionException.ErrorCode.StreamCorrupt);
        }

        bool firstFile = true;
        for (int i = 0; i < filecount; ++i)
        {
            long filesize = reader.ReadInt64();
            // A zero-length entry after the General one is skipped, so fewer campaigns can come
            // back than the count minus one.
            if (filesize == 0 && savefileCollection.general != null) {
                continue;
            }
            byte[] content = reader.ReadBytes((int)filesize);

            MemoryStream ms = new MemoryStream(content);

            RijndaelManaged rm = new RijndaelManaged();
            // Each entry gets its own decryptor, because each was encrypted separately as a whole
            // file.
            ICryptoTransform transformer = rm.CreateDecryptor(cryptoKey, cryptoVector);
            using (CryptoStream cs = new CryptoStream(ms, transformer, CryptoStreamMode.Read))
            {
                if (firstFile) {
					savefileCollection.general = (General)model.Deserialize(cs, null, typeof(General));
                    firstFile = false;
                }
				else {
					savefileCollection.campaigns.Add((SaveData.Campaign)model.Deserialize(cs, null, typeof(SaveData.Campaign)));
                }
            }
        }

        // Remove dangling save game names, where the campaign they belong to doesn't exist.
		List<int> namesToRemove = new List<int>();
        // Keys are gathered here and removed in the next loop so SaveGameNames is not changed
        // while being enumerated; a name whose value matches no campaign's fileName, such as one
        // whose entry was skipped as empty, is dropped.
        foreach (KeyValuePair<int, string> namePair in savefileCollection.general.SaveGameNames)
        {
			SaveData.Campaign campaign = savefileCollection.campaigns.Find((SaveData.Campaign X) => { return X.fileName == namePair.Value;});
            if (campaign == null) {
                namesToRemove.Add(namePair.Key);
            }
        }
        foreach (int key in namesToRemove)
        {
            savefileCollection.general.SaveGameNames.Remove(key);
        }

        // Extra bytes after the last entry are only logged; the collection is still returned.
        if (iStream.ReadByte() != -1) {
            Debug.LogError("End of stream expected");
        }

        // The caller's stream is closed here and can't be used afterwards.
        iStream.Close();

        return savefileCollection;
    }
    #region Extension methods
    
    /// <summary>
    /// Writes to the file named by the object's own fileName, so that field must be set, as
    /// ReadFromFile's fallback does.
    /// </summary>
    public static void SaveToDisk(this SaveFile savefile)
    {
        WriteToFile(savefile.fileName, savefile);
    }
    public static void Delete(this SaveFile savefile)
    {
        DeleteFile(savefile.fileName);
    }
    #endregion
}
