/*
 * Reads and writes .sav files in a folder under the user's application data directory. Initialize
 * computes the folder once and creates it if needed, and the public entry points call it. File
 * writes run on a thread-pool thread, serialized through a ManualResetEvent that is set when no
 * write is pending. Header listing reads each file in a separate task and returns them sorted
 * newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using System.IO;
namespace ProjectAutomata
{
	public static class SavegameStorage
	{
		/// <summary>
		/// The path is computed only once, but the directory is checked and recreated on every
		/// call.
		/// </summary>
		private static void Initialize()
		{
			if (SavegameStorage.savegamePath == null)
			{
				SavegameStorage.savegamePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/RiseOfIndustry/";
			}
			if (!Directory.Exists(SavegameStorage.savegamePath))
			{
				Directory.CreateDirectory(SavegameStorage.savegamePath);
			}
		}

		/// <summary>
		/// The extension comparison is case-sensitive, so only files ending exactly in ".sav" are
		/// returned.
		/// </summary>
		public static string[] GetAllSavegamePaths()
		{
			SavegameStorage.Initialize();
			if (!Directory.Exists(SavegameStorage.savegamePath))
			{
				return new string[0];
			}
			return (from path in Directory.GetFiles(SavegameStorage.savegamePath)
			where System.IO.Path.GetExtension(path) == ".sav"
			select path).ToArray<string>();
		}

		/// <summary>
		/// A file that cannot be deleted is logged and the rest are still attempted.
		/// </summary>
		public static void PurgeAllSavegames()
		{
			foreach (string path in SavegameStorage.GetAllSavegamePaths())
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception e)
				{
					Debug.LogError("Could not delete savegame: " + path);
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// GetFileSystemEntries also returns directories, so a directory named "x.sav" is read,
		/// fails, and is logged and dropped like any unreadable file.
		/// </summary>
		public static Task<List<Tuple<string, SavegameHeader>>> GetAllSavegames()
		{
			SavegameStorage.Initialize();
			string[] files = (from s in Directory.GetFileSystemEntries(SavegameStorage.savegamePath)
			where System.IO.Path.GetExtension(s).Equals(".sav")
			select s).ToArray<string>();
			Task<Tuple<string, SavegameHeader>>[] tasks = new Task<Tuple<string, SavegameHeader>>[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				string save = files[i];
				// Each task is started immediately and catches its own errors, returning null, so
				// WhenAll never faults because of a bad file.
				Task<Tuple<string, SavegameHeader>> task = new Task<Tuple<string, SavegameHeader>>(delegate()
				{
					try
					{
						return new Tuple<string, SavegameHeader>(save, SavegameHeader.Deserialize(File.ReadAllBytes(save)));
					}
					catch (Exception e)
					{
						Debug.LogError("Error while loading savegame headers on file " + save + " !");
						Debug.LogException(e);
					}
					return null;
				});
				task.Start();
				tasks[i] = task;
			}
			// Null results are removed and the remaining headers are sorted by timestamp, newest
			// first.
			return System.Threading.Tasks.Task.WhenAll<Tuple<string, SavegameHeader>>(tasks).ContinueWith<List<Tuple<string, SavegameHeader>>>((Task<Tuple<string, SavegameHeader>[]> resultsTask) => (from r in resultsTask.Result
			where r != null
			orderby r.obj2.timestamp descending
			select r).ToList<Tuple<string, SavegameHeader>>());
		}

		public static bool SavegameExists(string name)
		{
			SavegameStorage.Initialize();
			return File.Exists(SavegameStorage.GetSavegamePath(name));
		}

		public static string GetSavegamePath(string name)
		{
			SavegameStorage.Initialize();
			// For example, the name "Run1" gives the saves folder + "Run1.sav".
			return SavegameStorage.savegamePath + Utils.ReplaceIllegalNameCharacters(name) + ".sav";
		}

		public static bool isSaving
		{
			get
			{
				return SavegameStorage._waitFileWrite.WaitOne(0);
			}
		}

		/// <summary>
		/// Blocks the caller until the pending background write, if any, has finished.
		/// </summary>
		public static void WaitSavingCompleted()
		{
			SavegameStorage._waitFileWrite.WaitOne();
		}

		public static void SaveSavegame(string name, Savegame savegame, SavegameHeader header)
		{
			// Waits for any previous write before resetting the event, so at most one write from
			// this method is pending at a time.
			SavegameStorage.WaitSavingCompleted();
			SavegameStorage._waitFileWrite.Reset();
			byte[] bytes;
			string savePath;
			try
			{
				SavegameStorage.Initialize();
				// Serialization finishes on the calling thread. The worker uses only the bytes, so
				// the caller may change the savegame after this returns.
				bytes = Savegame.Serialize(savegame, header);
				savePath = SavegameStorage.GetSavegamePath(name);
			}
			catch
			{
				// The event is set again before rethrowing, so later saves and waits do not block
				// forever.
				SavegameStorage._waitFileWrite.Set();
				throw;
			}
			if (!ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					File.WriteAllBytes(savePath, bytes);
				}
				finally
				{
					SavegameStorage._waitFileWrite.Set();
				}
			}))
			{
				// If the work item cannot be queued, no write happens and the event is set again.
				SavegameStorage._waitFileWrite.Set();
			}
		}

		/// <summary>
		/// Runs synchronously; read and deserialize exceptions reach the caller.
		/// </summary>
		public static Savegame LoadSavegame(string name)
		{
			SavegameStorage.Initialize();
			byte[] bytes = File.ReadAllBytes(SavegameStorage.GetSavegamePath(name));
			return Savegame.Deserialize(bytes);
		}

		/// <summary>
		/// Starts set, meaning no write is pending; SaveSavegame resets it while a write is in
		/// flight.
		/// </summary>
		private static readonly ManualResetEvent _waitFileWrite = new ManualResetEvent(true);

		private const string SAVEGAME_FILE_EXTENSION = ".sav";

		private const string _savegamePath = "/RiseOfIndustry/";

		/// <summary>
		/// Null until the first Initialize call.
		/// </summary>
		private static string savegamePath;
	}
}
