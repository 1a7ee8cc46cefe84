// Stand-in for the native mount API, the formatter marshaller, and the mount service and driver
// behind them, which run only on Windows: one mount service in this process, whose mounts reach
// their formatters over pipes, one JSON array a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

// The state field of each native object is set by New, through a pointer.
#pragma warning disable CS0169, CS0649

public static unsafe class PfmNative
{
	/// <summary>
	/// Guards the mount table and the change counter, and is pulsed at each change.
	/// </summary>
	private static readonly object sync = new object();

	private static readonly List<MountState> mounts = new List<MountState>();

	private static long changeCounter;

	private static int lastMountId;

	private static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

	/// <summary>
	/// What a List request brings back: the entries that the formatter added, and whether it called
	/// NoMore.
	/// </summary>
	public class ListAnswer
	{
		public List<string> endNames = new List<string>();

		public List<PfmAttribs> attribs = new List<PfmAttribs>();

		public bool noMore;
	}

	internal class MountState
	{
		public int mountId, mountFlags, statusFlags, volumeFlags;

		public long changeInstance;

		public char driveLetter;

		public string mountSourceName, mountPoint, uncName, ownerId, ownerName, formatterName, mountEndName;

		/// <summary>
		/// Request pipe to the formatter; null when no formatter runs or once unmounted.
		/// </summary>
		public StreamWriter requests;

		public BlockingCollection<string> answers = new BlockingCollection<string>();

		public MountState Copy()
		{
			return (MountState)MemberwiseClone();
		}
	}

	/// <summary>
	/// State of one native mount: the live mount, and the snapshot that its getters read.
	/// </summary>
	internal class MountHandle
	{
		public MountState live, snapshot;
	}

	internal class MonitorState
	{
		public bool cancelled;
	}

	internal class MarshallerState
	{
		public string traceChannelName;

		public SafeFileHandle status;

		public CancellationTokenSource cancel = new CancellationTokenSource();

		public void Trace(string line)
		{
			if (traceChannelName != null)
			{
				Console.Error.WriteLine(traceChannelName + ": " + line);
			}
		}
	}

	internal class FileMountState
	{
		/// <summary>
		/// Result of Start, which WaitReady gives; invalid until Start.
		/// </summary>
		public int error = PfmError.invalid;

		public MountState mount;

		public bool detached;

		public PfmFileMountUi ui;
	}

	/// <summary>
	/// Allocates a native object whose only field is a handle to its managed state.
	/// </summary>
	internal static T* New<T>(object state) where T : unmanaged
	{
		T* native = (T*)NativeMemory.Alloc((nuint)sizeof(T));
		*(GCHandle*)native = GCHandle.Alloc(state);
		return native;
	}

	private static void Free(void* native)
	{
		((GCHandle*)native)->Free();
		NativeMemory.Free(native);
	}

	private static bool Same(string a, string b)
	{
		return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Stamps a mount with the next change instance and wakes every waiter; called under sync.
	/// </summary>
	private static void Changed(MountState m)
	{
		m.changeInstance = ++changeCounter;
		System.Threading.Monitor.PulseAll(sync);
	}

	/// <summary>
	/// Waits under sync until check gives a code other than -1; a negative timeout waits forever.
	/// </summary>
	private static int WaitFor(int timeoutMsecs, Func<int> check)
	{
		long deadline = timeoutMsecs < 0 ? long.MaxValue : Environment.TickCount64 + timeoutMsecs;
		lock (sync)
		{
			for (int error = check(); ; error = check())
			{
				long left = deadline - Environment.TickCount64;
				if (error != -1 || left <= 0)
				{
					return error != -1 ? error : PfmError.timeout;
				}
				System.Threading.Monitor.Wait(sync, (int)Math.Min(left, int.MaxValue));
			}
		}
	}

	/// <summary>
	/// Names the mount and puts it in the table; called under sync.
	/// </summary>
	internal static int Add(MountState m)
	{
		m.mountEndName = m.mountSourceName.Split('\\', '/').Last();
		m.uncName = @"\\pfm\" + m.mountEndName;
		m.mountPoint = m.driveLetter != '\0' && (m.mountFlags & PfmMountFlag.uncOnly) == 0 ? m.driveLetter + ":" : m.uncName;
		m.ownerName = string.IsNullOrEmpty(m.ownerId) ? Environment.UserName : m.ownerId;
		if (mounts.Any(o => Same(o.mountSourceName, m.mountSourceName) || Same(o.mountPoint, m.mountPoint)))
		{
			return PfmError.exists;
		}
		m.mountId = ++lastMountId;
		mounts.Add(m);
		Changed(m);
		return 0;
	}

	/// <summary>
	/// Takes the mount out of the table and closes its request pipe; called under sync.
	/// </summary>
	internal static void Remove(MountState m)
	{
		mounts.Remove(m);
		m.statusFlags = PfmStatusFlag.closed;
		m.requests?.Dispose();
		m.requests = null;
		Changed(m);
	}

	internal static PfmMount* Open(MountState m)
	{
		lock (sync)
		{
			return New<PfmMount>(new MountHandle { live = m, snapshot = m.Copy() });
		}
	}

	private static int Open(Func<MountState, bool> match, PfmMount** mount)
	{
		MountState m;
		lock (sync)
		{
			m = mounts.FirstOrDefault(match);
		}
		if (m == null)
		{
			return PfmError.notFound;
		}
		*mount = Open(m);
		return 0;
	}

	/// <summary>
	/// Reads the formatter's lines: the first makes the mount ready, the rest answer requests.
	/// </summary>
	private static void Read(MountState m, StreamReader reader)
	{
		string hello = reader.ReadLine();
		if (hello != null)
		{
			JsonElement volume = JsonDocument.Parse(hello).RootElement;
			lock (sync)
			{
				m.volumeFlags = volume[0].GetInt32();
				m.formatterName = volume[1].GetString();
				m.statusFlags = PfmStatusFlag.ready;
				Changed(m);
			}
			for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
			{
				m.answers.Add(line);
			}
		}
		reader.Dispose();
		m.answers.CompleteAdding();
		lock (sync)
		{
			m.statusFlags = PfmStatusFlag.disconnect;
			Changed(m);
			if ((m.mountFlags & PfmMountFlag.unmountOnDisconnect) != 0)
			{
				Remove(m);
			}
		}
	}

	/// <summary>
	/// Type of an argument on the pipe: a ref argument travels as its value, the list slot as the
	/// list answer.
	/// </summary>
	private static Type ArgType(ParameterInfo parameter)
	{
		Type type = parameter.ParameterType;
		return type.IsPointer ? typeof(ListAnswer) : type.IsByRef ? type.GetElementType() : type;
	}

	private static object[] Args(JsonElement line, ParameterInfo[] parameters)
	{
		return parameters.Select((p, i) => line[i + 1].Deserialize(ArgType(p), json)).ToArray();
	}

	/// <summary>
	/// Sends one request to the mount's formatter and waits for its answer.
	/// </summary>
	private static int Send(MountState m, string op, object[] args)
	{
		lock (m)
		{
			StreamWriter requests = m.requests;
			if (requests == null)
			{
				return PfmError.unsupported;
			}
			requests.WriteLine(JsonSerializer.Serialize(new object[] { op }.Concat(args), json));
			if (!m.answers.TryTake(out string line, Timeout.Infinite))
			{
				return PfmError.disconnect;
			}
			JsonElement answer = JsonDocument.Parse(line).RootElement;
			Args(answer, typeof(PfmFormatterOps).GetMethod(op).GetParameters()).CopyTo(args, 0);
			return answer[0].GetInt32();
		}
	}

	/// <summary>
	/// The operating system's part: sends one file system request to the formatter of the mount at
	/// mountPoint and waits for the answer; ref arguments come back in args.
	/// </summary>
	public static int Request(string mountPoint, string op, object[] args)
	{
		MountState m;
		lock (sync)
		{
			m = mounts.FirstOrDefault(o => Same(o.mountPoint, mountPoint));
		}
		return m == null ? PfmError.notFound : Send(m, op, args);
	}

	internal struct PfmApi
	{
		private GCHandle state;

		public string Version()
		{
			return typeof(PfmApi).Assembly.GetName().Version.ToString();
		}

		public int MountCreate(PfmMountCreateParams mcp, PfmMount** mount)
		{
			if (string.IsNullOrEmpty(mcp.mountSourceName) || mcp.toFormatterWrite == null || mcp.fromFormatterRead == null)
			{
				return PfmError.invalid;
			}
			MountState m = new MountState { mountSourceName = mcp.mountSourceName, mountFlags = mcp.mountFlags, driveLetter = mcp.driveLetter, ownerId = mcp.ownerId, statusFlags = PfmStatusFlag.initializing };
			lock (sync)
			{
				int error = Add(m);
				if (error != 0)
				{
					return error;
				}
				Module1.ESafeDuplicateHandle(mcp.toFormatterWrite.DangerousGetHandle(), out SafeFileHandle write);
				Module1.ESafeDuplicateHandle(mcp.fromFormatterRead.DangerousGetHandle(), out SafeFileHandle read);
				m.requests = new StreamWriter(new FileStream(write, FileAccess.Write, 1)) { AutoFlush = true };
				StreamReader reader = new StreamReader(new FileStream(read, FileAccess.Read, 1));
				new Thread(() => Read(m, reader)) { IsBackground = true }.Start();
			}
			*mount = Open(m);
			return 0;
		}

		public int MountSourceNameOpen(string mountSourceName, PfmMount** mount)
		{
			return Open(m => Same(m.mountSourceName, mountSourceName), mount);
		}

		public int MountPointOpen(string mountPoint, PfmMount** mount)
		{
			return Open(m => Same(m.mountPoint, mountPoint), mount);
		}

		public int MountEndNameOpen(string mountEndName, PfmMount** mount)
		{
			return Open(m => Same(m.mountEndName, mountEndName), mount);
		}

		public int MountIdOpen(int mountId, PfmMount** mount)
		{
			return Open(m => m.mountId == mountId, mount);
		}

		public int MountIterate(long startChangeInstance, long* nextChangeInstance, PfmIterator** iterator)
		{
			lock (sync)
			{
				*nextChangeInstance = changeCounter + 1;
				*iterator = New<PfmIterator>(new Queue<MountState>(mounts.Where(m => m.changeInstance >= startChangeInstance).OrderBy(m => m.mountId).Select(m => m.Copy())));
			}
			return 0;
		}

		public int Monitor(PfmMonitor** monitor)
		{
			*monitor = New<PfmMonitor>(new MonitorState());
			return 0;
		}

		public int FileMountCreate(PfmFileMount** fileMount)
		{
			*fileMount = New<PfmFileMount>(new FileMountState());
			return 0;
		}

		public void Release()
		{
			Free(Unsafe.AsPointer(ref this));
		}
	}

	internal struct PfmMount
	{
		private GCHandle state;

		private MountHandle Handle => (MountHandle)state.Target;

		private MountState Snapshot => Handle.snapshot;

		public int Refresh()
		{
			lock (sync)
			{
				Handle.snapshot = Handle.live.Copy();
			}
			return 0;
		}

		public int GetMountId()
		{
			return Snapshot.mountId;
		}

		public int GetMountFlags()
		{
			return Snapshot.mountFlags;
		}

		public int GetStatusFlags()
		{
			return Snapshot.statusFlags;
		}

		public int GetVolumeFlags()
		{
			return Snapshot.volumeFlags;
		}

		public long GetChangeInstance()
		{
			return Snapshot.changeInstance;
		}

		public string GetMountSourceName()
		{
			return Snapshot.mountSourceName;
		}

		public string GetMountPoint()
		{
			return Snapshot.mountPoint;
		}

		public string GetUncName()
		{
			return Snapshot.uncName;
		}

		public string GetOwnerId()
		{
			return Snapshot.ownerId;
		}

		public string GetOwnerName()
		{
			return Snapshot.ownerName;
		}

		public string GetFormatterName()
		{
			return Snapshot.formatterName;
		}

		public char GetDriveLetter()
		{
			return Snapshot.driveLetter;
		}

		public string GetMountEndName()
		{
			return Snapshot.mountEndName;
		}

		/// <summary>
		/// 0 once the mount is ready, or disconnect when its formatter went away first.
		/// </summary>
		public int WaitReady(int timeoutMsecs)
		{
			MountState m = Handle.live;
			return WaitFor(timeoutMsecs, () => (m.statusFlags & PfmStatusFlag.ready) != 0 ? 0 : (m.statusFlags & PfmStatusFlag.initializing) != 0 ? -1 : PfmError.disconnect);
		}

		public int Unmount(int unmountFlags)
		{
			lock (sync)
			{
				Remove(Handle.live);
			}
			return 0;
		}

		public int Flush()
		{
			return Send(Handle.live, "FlushMedia", new object[] { false });
		}

		/// <summary>
		/// Sends a control request for the volume itself (open id 0) at the owner's access level.
		/// </summary>
		public int Control(int controlCode, byte[] input, int inputSize, ref byte[] output, int maxOutputSize, ref int outputSize)
		{
			object[] args = { 0L, PfmAccessLevel.owner, controlCode, input.Take(inputSize).ToArray(), new byte[maxOutputSize], 0 };
			int error = Send(Handle.live, "Control", args);
			output = (byte[])args[4];
			outputSize = (int)args[5];
			return error;
		}

		public void Release()
		{
			Free(Unsafe.AsPointer(ref this));
		}
	}

	internal struct PfmIterator
	{
		private GCHandle state;

		/// <summary>
		/// Gives the next mount's id and change instance, then 0.
		/// </summary>
		public int Next(long* changeInstance)
		{
			Queue<MountState> queue = (Queue<MountState>)state.Target;
			if (queue.Count == 0)
			{
				return 0;
			}
			MountState m = queue.Dequeue();
			*changeInstance = m.changeInstance;
			return m.mountId;
		}

		public void Release()
		{
			Free(Unsafe.AsPointer(ref this));
		}
	}

	internal struct PfmMonitor
	{
		private GCHandle state;

		public int Wait(long nextChangeInstance, int timeoutMsecs)
		{
			MonitorState monitor = (MonitorState)state.Target;
			return WaitFor(timeoutMsecs, () => monitor.cancelled ? PfmError.cancelled : changeCounter >= nextChangeInstance ? 0 : -1);
		}

		public void Cancel()
		{
			lock (sync)
			{
				((MonitorState)state.Target).cancelled = true;
				System.Threading.Monitor.PulseAll(sync);
			}
		}

		public void Release()
		{
			Free(Unsafe.AsPointer(ref this));
		}
	}

	/// <summary>
	/// The formatter ops as the marshaller calls them; List takes the native list result.
	/// </summary>
	internal interface PfmFormatterOps
	{
		int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName);

		int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs);

		int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName);

		int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, bool deleteSource, long writeTime);

		int Delete(long openId, long parentFileId, string endName, long writeTime);

		int Close(long openId, long openSequence);

		int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime, long writeTime, long changeTime, ref PfmOpenAttribs openAttribs);

		int List(long openId, long listId, PfmMarshallerListResult* listResult);

		int ListEnd(long openId, long listId);

		int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize);

		int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize);

		int SetSize(long openId, long fileSize);

		int Capacity(ref long totalCapacity, ref long availableCapacity);

		int FlushMedia(ref bool mediaClean);

		int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize);

		int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel);

		int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs);
	}

	/// <summary>
	/// Collects the entries of one List request.
	/// </summary>
	internal struct PfmMarshallerListResult
	{
		private GCHandle state;

		public bool Add(ref PfmAttribs attribs, string endName, out bool needMore)
		{
			ListAnswer answer = (ListAnswer)state.Target;
			answer.attribs.Add(attribs);
			answer.endNames.Add(endName);
			needMore = true;
			return true;
		}

		public void NoMore()
		{
			((ListAnswer)state.Target).noMore = true;
		}

		public void Release()
		{
			Free(Unsafe.AsPointer(ref this));
		}
	}

	internal struct PfmMarshaller
	{
		private GCHandle state;

		private MarshallerState Marshaller => (MarshallerState)state.Target;

		public void SetTrace(string traceChannelName)
		{
			Marshaller.traceChannelName = traceChannelName;
		}

		public void SetStatus(SafeFileHandle write)
		{
			Marshaller.status = write;
		}

		/// <summary>
		/// Writes to the status handle, else to standard output.
		/// </summary>
		public void Print(string data)
		{
			if (Marshaller.status == null)
			{
				Console.Out.Write(data);
			}
			else
			{
				new FileStream(Marshaller.status, FileAccess.Write, 1).Write(Encoding.UTF8.GetBytes(data));
			}
		}

		/// <summary>
		/// Maps a Windows system error code to a PfmError code.
		/// </summary>
		public int ConvertSystemError(int systemError)
		{
			return systemError switch
			{
				0 => PfmError.success,
				2 => PfmError.notFound,
				3 => PfmError.parentNotFound,
				5 => PfmError.accessDenied,
				8 or 14 => PfmError.outOfMemory,
				38 => PfmError.endOfData,
				50 => PfmError.unsupported,
				80 or 183 => PfmError.exists,
				87 => PfmError.invalid,
				112 => PfmError.noSpace,
				123 => PfmError.badName,
				145 => PfmError.notEmpty,
				267 => PfmError.notAFolder,
				1223 => PfmError.cancelled,
				1460 => PfmError.timeout,
				_ => PfmError.failed,
			};
		}

		public int Identify(byte[] mountFileData, string formatterName)
		{
			return mountFileData.AsSpan().StartsWith(Encoding.UTF8.GetBytes(formatterName)) ? 0 : PfmError.unsupported;
		}

		public int GetPassword(SafeFileHandle read, string prompt, out string password)
		{
			Print(prompt);
			password = new StreamReader(new FileStream(read, FileAccess.Read, 1)).ReadLine();
			return password == null ? PfmError.cancelled : 0;
		}

		/// <summary>
		/// Says the volume flags and formatter name, then answers each request line by calling the op
		/// of its name, until the requests end or ServeCancel.
		/// </summary>
		public int Serve(PfmFormatterOps formatterOps, int volumeFlags, string formatterName, SafeFileHandle toFormatterRead, SafeFileHandle fromFormatterWrite)
		{
			MarshallerState marshaller = Marshaller;
			StreamReader reader = new StreamReader(new FileStream(toFormatterRead, FileAccess.Read, 1));
			StreamWriter writer = new StreamWriter(new FileStream(fromFormatterWrite, FileAccess.Write, 1)) { AutoFlush = true };
			writer.WriteLine(JsonSerializer.Serialize(new object[] { volumeFlags, formatterName }));
			while (true)
			{
				Task<string> read = Task.Run(() => reader.ReadLine());
				try
				{
					read.Wait(marshaller.cancel.Token);
				}
				catch (OperationCanceledException)
				{
					return PfmError.cancelled;
				}
				if (read.Result == null)
				{
					return 0;
				}
				marshaller.Trace(read.Result);
				JsonElement request = JsonDocument.Parse(read.Result).RootElement;
				MethodInfo op = typeof(PfmFormatterOps).GetMethod(request[0].GetString());
				ParameterInfo[] parameters = op.GetParameters();
				object[] args = Args(request, parameters);
				int list = Array.FindIndex(parameters, p => p.ParameterType.IsPointer);
				ListAnswer answer = new ListAnswer();
				PfmMarshallerListResult* listResult = list < 0 ? null : New<PfmMarshallerListResult>(answer);
				if (listResult != null)
				{
					args[list] = Pointer.Box(listResult, parameters[list].ParameterType);
				}
				object result = op.Invoke(formatterOps, args);
				if (listResult != null)
				{
					listResult->Release();
					args[list] = answer;
				}
				string line = JsonSerializer.Serialize(new[] { result }.Concat(args), json);
				marshaller.Trace(line);
				writer.WriteLine(line);
			}
		}

		public void ServeCancel()
		{
			Marshaller.cancel.Cancel();
		}

		public void Release()
		{
			Free(Unsafe.AsPointer(ref this));
		}
	}

	/// <summary>
	/// The start parameters as the native file mount takes them.
	/// </summary>
	internal struct PfmFileMountCreateParams
	{
		public string mountFileName;

		public int mountFlags;

		public int fileMountFlags;

		public char driveLetter;

		public string ownerId;

		public string formatterName;

		public string password;

		public PfmFileMountUi ui;
	}

	internal interface PfmFileMountUi
	{
		void Start();

		void Complete(string errorMessage);

		void Status(string data, bool endOfLine);

		void Suspend();

		void Resume();

		string QueryPassword(string prompt, int count);

		void ClearPassword();
	}

	/// <summary>
	/// Mounts a container file; no container formatter runs here, so the mount has none.
	/// </summary>
	internal struct PfmFileMount
	{
		private GCHandle state;

		private FileMountState FileMount => (FileMountState)state.Target;

		public int Start(PfmFileMountCreateParams fmp)
		{
			FileMountState f = FileMount;
			f.ui = fmp.ui;
			f.ui?.Start();
			MountState m = null;
			lock (sync)
			{
				f.error = PfmError.notFound;
				if (File.Exists(fmp.mountFileName))
				{
					m = new MountState { mountSourceName = Path.GetFullPath(fmp.mountFileName), mountFlags = fmp.mountFlags, driveLetter = fmp.driveLetter, ownerId = fmp.ownerId, formatterName = fmp.formatterName, statusFlags = PfmStatusFlag.ready };
					f.error = Add(m);
				}
			}
			if (f.error == 0)
			{
				f.mount = m;
				f.ui?.Status(m.mountSourceName + " mounted on " + m.mountPoint, true);
			}
			f.ui?.Complete(f.error == 0 ? null : "Cannot mount " + fmp.mountFileName + ": error " + f.error);
			return f.error;
		}

		public int WaitReady()
		{
			return FileMount.error;
		}

		public int GetMount(PfmMount** mount)
		{
			if (FileMount.mount == null)
			{
				return PfmError.notFound;
			}
			*mount = Open(FileMount.mount);
			return 0;
		}

		public void Cancel()
		{
			FileMountState f = FileMount;
			lock (sync)
			{
				f.error = PfmError.cancelled;
				if (f.mount != null)
				{
					Remove(f.mount);
				}
			}
		}

		public void Detach()
		{
			FileMount.detached = true;
		}

		/// <summary>
		/// Text for the container formatter, and none runs.
		/// </summary>
		public void Send(string data, bool endOfLine)
		{
		}

		public void Status(string data, bool endOfLine)
		{
			FileMount.ui?.Status(data, endOfLine);
		}

		/// <summary>
		/// Unmounts the mount unless Detach was called.
		/// </summary>
		public void Release()
		{
			FileMountState f = FileMount;
			if (!f.detached && f.mount != null)
			{
				lock (sync)
				{
					Remove(f.mount);
				}
			}
			Free(Unsafe.AsPointer(ref this));
		}
	}
}
