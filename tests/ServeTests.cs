/*
 * Tests the marshaller serving a mount through Formatter, a DispatchProxy that records each op.
 * Serve creates a mount on new pipes, runs marshaller.Serve on a background task and waits until
 * the mount is ready. Every op returns the length of its name, so a result shows which op ran.
 * EveryOpReachesTheFormatter sends each op with PfmNative.Request and compares, as JSON, what was
 * sent, what the formatter saw and what came back. Dispose unmounts any mount made, which also
 * ends the serve task. Other tests cover the status pipe, password prompts, Identify, error
 * conversion and tracing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Xunit;

/// <summary>
/// A formatter that keeps the arguments of each op, sets its ref arguments to samples, adds one
/// entry to a list, and returns the length of the op's name.
/// </summary>
public class Formatter : DispatchProxy
{
	/// <summary>
	/// Holds the arguments of the last op. List results are replaced by null so that only plain
	/// values are compared as JSON.
	/// </summary>
	public object[] seen;

	/// <summary>
	/// Gives a fixed value for a type and a number. For n=3: bool true, int 3, long 3, "s3",
	/// {"s3"}, byte {3}, or an attribs struct carrying 3. Any other type gives null.
	/// </summary>
	public static object Sample(Type type, int n)
	{
		return type == typeof(bool) ? n % 2 == 1 : type == typeof(int) ? n : type == typeof(long) ? (long)n : type == typeof(string) ? "s" + n
			: type == typeof(string[]) ? new[] { "s" + n } : type == typeof(byte[]) ? new[] { (byte)n }
			: type == typeof(PfmOpenAttribs) ? new PfmOpenAttribs { openId = n } : type == typeof(PfmMediaInfo) ? new PfmMediaInfo { mediaId64 = n } : null;
	}

	protected override object Invoke(MethodInfo op, object[] args)
	{
		// The copy is taken before the ref arguments are overwritten below, so seen keeps the
		// inputs.
		seen = args.Select(a => a is PfmMarshallerListResult ? null : a).ToArray();
		ParameterInfo[] parameters = op.GetParameters();
		for (int i = 0; i < args.Length; i++)
		{
			if (parameters[i].ParameterType.IsByRef)
			{
				// A ref argument at index i is set to the sample for 100+i. For example, index 4
				// of a byte array becomes {104}.
				args[i] = Sample(parameters[i].ParameterType.GetElementType(), 100 + i);
			}
			if (args[i] is PfmMarshallerListResult list)
			{
				PfmAttribs attribs = new PfmAttribs { fileId = 5 };
				// The single entry is accepted and more is asked for. NoMore then ends the list,
				// which the test expects as a ListAnswer with noMore set.
				Assert.True(list.Add(ref attribs, "entry", out bool needMore) && needMore);
				list.NoMore();
			}
		}
		return op.Name.Length;
	}
}

public class ServeTests : IDisposable
{
	private readonly PfmApi api = Helpers.Api();

	private readonly PfmFormatterOps formatter = DispatchProxy.Create<PfmFormatterOps, Formatter>();

	private PfmMarshaller marshaller;

	private PfmMount mount;

	private Task<int> serve;

	private static string Json(object value)
	{
		return JsonSerializer.Serialize(value, new JsonSerializerOptions { IncludeFields = true });
	}

	private void Serve()
	{
		Assert.Equal(0, PfmStatic.MarshallerFactory(out marshaller));
		Helpers.Mount(api, "/data/serve.img", 'S', out mount, out SafeFileHandle toFormatterRead, out SafeFileHandle fromFormatterWrite);
		// Serve blocks until the mount is unmounted or serving is cancelled. Tests await its
		// result.
		serve = Task.Run(() => marshaller.Serve(formatter, PfmVolumeFlag.readOnly | PfmVolumeFlag.xattr, "testfs", toFormatterRead, fromFormatterWrite));
		// The mount becomes ready only once the formatter side answers.
		Assert.Equal(0, mount.WaitReady(5000));
	}

	public void Dispose()
	{
		mount?.Unmount(0);
	}

	[Fact]
	public async Task ServeMakesTheMountReadyUntilUnmount()
	{
		Serve();
		mount.Refresh();
		Assert.Equal(PfmStatusFlag.ready, mount.GetStatusFlags());
		Assert.Equal("testfs", mount.GetFormatterName());
		Assert.Equal(PfmVolumeFlag.readOnly | PfmVolumeFlag.xattr, mount.GetVolumeFlags());
		mount.Unmount(0);
		Assert.Equal(0, await serve);
	}

	[Fact]
	public void EveryOpReachesTheFormatter()
	{
		Serve();
		// The answer expected from Formatter's one Add followed by NoMore.
		PfmNative.ListAnswer listed = new PfmNative.ListAnswer { noMore = true };
		listed.endNames.Add("entry");
		listed.attribs.Add(new PfmAttribs { fileId = 5 });
		MethodInfo[] ops = typeof(PfmFormatterOps).GetMethods();
		// The loop covers all 17 formatter ops.
		Assert.Equal(17, ops.Length);
		foreach (MethodInfo op in ops)
		{
			ParameterInfo[] parameters = op.GetParameters();
			Type[] types = parameters.Select(p => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType).ToArray();
			// Inputs use i+1, so they differ from the 100+i values written back to ref arguments.
			object[] sent = types.Select((type, i) => Formatter.Sample(type, i + 1)).ToArray();
			// Request writes the outputs into args, so sent is kept unchanged for comparison.
			object[] args = (object[])sent.Clone();
			Assert.Equal(op.Name.Length, PfmNative.Request("s:", op.Name, args));
			Assert.Equal(Json(sent), Json(((Formatter)formatter).seen));
			// After the call, ref arguments hold their samples, list arguments hold the list
			// answer, and all others are still the sent values.
			Assert.Equal(Json(types.Select((type, i) => parameters[i].ParameterType.IsByRef ? Formatter.Sample(type, 100 + i) : type == typeof(PfmMarshallerListResult) ? listed : sent[i])), Json(args));
		}
		// "s:" reaches the mount on drive S. "t:" names no mount and gives notFound.
		Assert.Equal(PfmError.notFound, PfmNative.Request("t:", "Close", new object[] { 1L, 2L }));
	}

	[Fact]
	public void WaitReadyAndControl()
	{
		Helpers.Mount(api, "/data/unserved.img", '\0', out PfmMount unserved, out _, out _);
		// A mount that nobody serves is never ready, so the wait times out.
		Assert.Equal(PfmError.timeout, unserved.WaitReady(50));
		unserved.Unmount(0);
		Serve();
		byte[] output = null;
		int outputSize = 0;
		// Only 2 of the 3 input bytes are passed on. The formatter sees an output buffer of the
		// maximum size, 16. Ref indexes 4 and 5 come back as {104} and 105.
		Assert.Equal("Control".Length, mount.Control(3, new byte[] { 1, 2, 3 }, 2, ref output, 16, ref outputSize));
		Assert.Equal(Json(new object[] { 0L, PfmAccessLevel.owner, 3, new byte[] { 1, 2 }, new byte[16], 0 }), Json(((Formatter)formatter).seen));
		Assert.Equal(new byte[] { 104 }, output);
		Assert.Equal(105, outputSize);
	}

	[Fact]
	public async Task FlushAndServeCancel()
	{
		Serve();
		// Flush reaches the formatter's FlushMedia op.
		Assert.Equal("FlushMedia".Length, mount.Flush());
		marshaller.ServeCancel();
		// ServeCancel makes Serve return cancelled.
		Assert.Equal(PfmError.cancelled, await serve);
	}

	[Fact]
	public void FormatterHelpers()
	{
		Assert.Equal(0, PfmStatic.MarshallerFactory(out marshaller));
		Helpers.Pipe(out SafeFileHandle statusRead, out SafeFileHandle statusWrite);
		Helpers.Pipe(out SafeFileHandle passwordRead, out SafeFileHandle passwordWrite);
		marshaller.SetStatus(statusWrite);
		marshaller.Print("status line\n");
		new FileStream(passwordWrite, FileAccess.Write, 1).Write(Encoding.UTF8.GetBytes("secret\n"));
		// The prompt goes to the status pipe. The line read comes back without its newline, as a
		// read-only SecureString.
		Assert.Equal(0, marshaller.GetPassword(passwordRead, "Password: ", out SecureString password));
		Assert.True(password.IsReadOnly());
		Assert.Equal("secret", new NetworkCredential(string.Empty, password).Password);
		passwordWrite.Dispose();
		// With the write end closed there is no line to read, so the result is cancelled and the
		// password is null.
		Assert.Equal(PfmError.cancelled, marshaller.GetPassword(passwordRead, "Again: ", out password));
		Assert.Null(password);
		statusWrite.Dispose();
		// Closing the write end lets ReadToEnd finish. The printed line comes first, then both
		// prompts in order.
		Assert.Equal("status line\nPassword: Again: ", new StreamReader(new FileStream(statusRead, FileAccess.Read, 1)).ReadToEnd());
		// The "testfs volume" data is accepted for "testfs", and the "other volume" data is
		// rejected with unsupported.
		Assert.Equal(0, marshaller.Identify(Encoding.UTF8.GetBytes("testfs volume"), "testfs"));
		Assert.Equal(PfmError.unsupported, marshaller.Identify(Encoding.UTF8.GetBytes("other volume"), "testfs"));
		// Some system codes share a result: 8 and 14 both give outOfMemory, and 80 and 183 both
		// give exists. Code 31, which has no listed mapping, gives failed.
		foreach ((int system, int error) in new[] { (0, PfmError.success), (2, PfmError.notFound), (3, PfmError.parentNotFound), (5, PfmError.accessDenied), (8, PfmError.outOfMemory), (14, PfmError.outOfMemory), (38, PfmError.endOfData), (50, PfmError.unsupported), (80, PfmError.exists), (183, PfmError.exists), (87, PfmError.invalid), (112, PfmError.noSpace), (123, PfmError.badName), (145, PfmError.notEmpty), (267, PfmError.notAFolder), (1223, PfmError.cancelled), (1460, PfmError.timeout), (31, PfmError.failed) })
		{
			Assert.Equal(error, marshaller.ConvertSystemError(system));
		}
		marshaller.Dispose();
		PfmStatic.MarshallerUnload();
	}

	[Fact]
	public void TraceGoesToStandardError()
	{
		TextWriter standardError = Console.Error;
		StringWriter trace = new StringWriter();
		Console.SetError(trace);
		Serve();
		marshaller.SetTrace("chan");
		mount.Flush();
		// Standard error is restored before the check, so later tests write to the real stream.
		Console.SetError(standardError);
		// Each trace line carries the channel name: first the FlushMedia request, then the reply
		// 10, the length of "FlushMedia".
		Assert.Contains("chan: [\"FlushMedia\",false]" + Environment.NewLine + "chan: [10,false]", trace.ToString());
	}
}
