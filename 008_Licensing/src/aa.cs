/*
 * Derives a 64-bit integrity key from the assembly's name, public key token and metadata tokens,
 * and separately draws license consumers in a list view. ComputeIntegrityKey checks its caller,
 * then, under a lock, decrypts the cached key held by a TeaCipher. Only when that yields 0 does it
 * hash the assembly bytes together with ComputeSeedB and the guard's own type token, then encrypt
 * the result back into the cipher. VerifyCaller and the cipher's own checks accept only calls from
 * code in this assembly, judged at a fixed stack depth. LicenseCell renders a consumer's name,
 * license type and status, and its MeasureHeight returns the matching row height.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text;

static class IntegrityGuard
{
	/// <summary>
	/// Holds the cached key in encrypted form; it is also the lock that serialises the first-time
	/// computation.
	/// </summary>
	static TeaCipher cipher = new TeaCipher();
	[MethodImpl(MethodImplOptions.NoInlining)]
	static internal long ComputeIntegrityKey()
	{
		// Returns 0 to callers from another assembly or to callers that fail the stack check.
		// NoInlining keeps this method as its own frame, so the depth counted in CheckStackFrame
		// holds.
		if (Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly || !VerifyCaller())
			return 0L;
		long key;
		List<byte> data;
		lock (cipher)
		{
			key = cipher.Decrypt();
			// Zero means nothing has been cached yet: the cipher's constructor encrypts 0 as its
			// starting value, and the computed key replaces it at the end of this block.
			if (key == 0L)
			{
				var assembly = Assembly.GetExecutingAssembly();
				data = new List<byte>();
				AssemblyName assemblyName;
				try
				{
					assemblyName = assembly.GetName();
				}
				catch
				{
					// If GetName throws, the name and the public key token are parsed from
					// FullName instead.
					assemblyName = new AssemblyName(assembly.FullName);
				}
				byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
				// An empty token, as for an unsigned assembly, is treated like a missing one, so
				// only a real token contributes bytes.
				if (publicKeyToken != null && publicKeyToken.Length == 0) publicKeyToken = null;
				if (publicKeyToken != null)
					data.AddRange(publicKeyToken);
				data.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
				var typeToken = GetToken(typeof(IntegrityGuard));
				var seed = SeedSourceB.ComputeSeedB();
				// Bytes of the type's metadata token and of ComputeSeedB are interleaved in a
				// fixed order. For a token of 0x02000005, the token contributes 0x00, 0x05, 0x02
				// and 0x00 at the 1st, 3rd, 5th and 7th of these eight positions.
				data.Add((byte)(typeToken >> 16));
				data.Add((byte)(seed >> 8));
				data.Add((byte)typeToken);
				data.Add((byte)seed);
				data.Add((byte)(typeToken >> 24));
				data.Add((byte)(seed >> 16));
				data.Add((byte)(typeToken >> 8));
				data.Add((byte)(seed >> 24));
				var count = data.Count;
				ulong hash = 0;
				for (int index = 0; index != count; index++)
				{
					// For each byte: add it, add a 20-bit left shift, then XOR with a 12-bit right
					// shift. From hash 0 and byte 1 this gives 1, then 0x100001, then 0x100101.
					// Each buffer byte is zeroed as soon as it has been mixed in.
					hash += data[index];
					hash += hash << 20;
					hash ^= hash >> 12;
					data[index] = 0;
				}
				// A final round of shifts mixes the total once more; the unchecked cast then
				// reinterprets the 64 bits as a signed long.
				hash += hash << 6;
				hash ^= hash >> 22;
				hash += hash << 30;
				key = unchecked((long)hash);
				key ^= 4037908835282637836;
				cipher.Encrypt(key);
			}
		}
		return key;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	static bool VerifyCaller()
	{
		if (!CheckStackFrame()) return false;
		return true;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	static bool CheckStackFrame()
	{
		// Frame 0 is this method, frame 1 is VerifyCaller and frame 2 is the guarded method
		// (ComputeIntegrityKey, Decrypt or Encrypt), so frame 3 is whatever called that method.
		// All of these are NoInlining, so the count does not shift.
		var trace = new StackTrace();
		var frame = trace.GetFrame(3);
		var method = frame == null ? null : frame.GetMethod();
		var declaringType = method == null ? null : method.DeclaringType;
		// The caller must be a method declared in this assembly. A missing frame, a global method
		// with no declaring type, or a frame on RuntimeMethodHandle all fail.
		if (declaringType == typeof(RuntimeMethodHandle))
			return false;
		if (declaringType == null)
			return false;
		if (declaringType.Assembly != typeof(IntegrityGuard).Assembly)
			return false;
		return true;
	}
	static int GetToken(Type type)
	{
		return type.MetadataToken;
	}
	/// <summary>
	/// Keeps one 64-bit value as two encrypted 32-bit halves, using XTEA-shaped rounds with a fixed
	/// 128-bit key. The constructor's Encrypt(0) passes the stack check because frame 3 is this
	/// constructor.
	/// </summary>
	sealed class TeaCipher
	{
		int low;
		int high;
		internal TeaCipher()
		{
			Encrypt(0);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long Decrypt()
		{
			// Callers that fail either check get a fixed nonzero value instead of the stored one.
			if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
				return 2918384;
			if (!IntegrityGuard.VerifyCaller())
				return 2918384;
			int[] key = { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };
			int first = low;
			int second = high;
			// The starting sum is delta times 32 rounds, wrapped: 0x9E3779B9 × 32 = 0xC6EF3720,
			// which is -957401312. Decrypt then subtracts delta so that it runs Encrypt's rounds
			// in reverse.
			int sum = -957401312;
			int delta = -1640531527;
			int round;
			for (round = 32; round != 0; round--)
			{
				// Precedence makes each step (((v << 4) ^ (v >> 5)) + v) ^ (sum + key[i]), since +
				// binds tighter than ^.
				second -= ((first << 4) ^ (first >> 5)) + first ^ sum + key[(int)((uint)sum >> 11) & 3];
				sum = unchecked(sum - delta);
				first -= ((second << 4) ^ (second >> 5)) + second ^ sum + key[sum & 3];
			}
			for (int index = 0; index != 4; index++)
				key[index] = 0;
			// The (uint) cast stops a negative low half from sign-extending over the high 32 bits.
			var result = (long)second << 32 | (uint)first;
			return unchecked(result);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Encrypt(long value)
		{
			if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
				return;
			if (!IntegrityGuard.VerifyCaller())
				return;
			int[] key = { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };
			int delta = -1640531527;
			// The low 32 bits go to first and the high 32 bits to second, matching how Decrypt
			// reassembles them.
			int first = (int)value;
			int second = (int)(value >> 32);
			int sum = 0;
			int round;
			for (round = 0; round != 32; round++)
			{
				first += ((second << 4) ^ (second >> 5)) + second ^ sum + key[sum & 3];
				sum += delta;
				second += ((first << 4) ^ (first >> 5)) + first ^ sum + key[(int)((uint)sum >> 11) & 3];
			}
			for (int index = 0; index != 4; index++)
				key[index] = 0;
			low = first;
			high = second;
		}
	}
	/// <summary>
	/// Each seed source mixes the metadata tokens of the nested seed types through SeedMixer. B
	/// calls C, C calls A, A calls E and D, E calls D, and D calls F, which uses tokens alone, so
	/// there is no cycle. Changing, adding or reordering types so that these tokens change also
	/// changes ComputeIntegrityKey's result.
	/// </summary>
	sealed class SeedSourceA
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedA()
		{
			return SeedMixer.SubtractThenXor(SeedMixer.SubtractThenXor(SeedSourceE.ComputeSeedE(), SeedMixer.XorThenSubtract(GetToken(typeof(SeedSourceA)), SeedSourceD.ComputeSeedD())), GetToken(typeof(SeedSourceC)));
		}
	}
	sealed class SeedSourceB
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedB()
		{
			return SeedMixer.XorWithDifference(SeedMixer.SubtractThenXor(GetToken(typeof(SeedSourceD)), SeedMixer.XorWithDifference(GetToken(typeof(SeedSourceB)), GetToken(typeof(SeedSourceA)))), SeedSourceC.ComputeSeedC());
		}
	}
	sealed class SeedSourceC
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedC()
		{
			return SeedMixer.XorThenSubtract(GetToken(typeof(SeedSourceC)), SeedMixer.XorWithDifference(SeedMixer.SubtractThenXor(GetToken(typeof(SeedSourceA)), GetToken(typeof(SeedSourceB))), SeedMixer.XorWithDifference(GetToken(typeof(SeedSourceE)) ^ -191283623, SeedSourceA.ComputeSeedA())));
		}
	}
	sealed class SeedSourceD
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedD()
		{
			return SeedMixer.XorThenSubtract(GetToken(typeof(SeedSourceE)), GetToken(typeof(SeedSourceF)) ^ SeedMixer.SubtractThenXor(GetToken(typeof(SeedSourceD)), SeedMixer.XorWithDifference(GetToken(typeof(SeedSourceC)), SeedSourceF.ComputeSeedF())));
		}
	}
	/// <summary>
	/// Three fixed two-argument mixes that add constants. All arithmetic is unchecked and wraps, so
	/// any int inputs are valid.
	/// </summary>
	static class SeedMixer
	{
		internal static int XorThenSubtract(int left, int right)
		{
			return unchecked(left ^ (right + 583366230));
		}
		internal static int SubtractThenXor(int left, int right)
		{
			return unchecked((left - 730886262) ^ (right + 1933058128));
		}
		internal static int XorWithDifference(int left, int right)
		{
			// left - right uses the original operands, so left enters the result twice.
			return unchecked(left ^ ((right + 460871131) ^ (left - right)));
		}
	}
	sealed class SeedSourceE
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedE()
		{
			return unchecked(SeedMixer.XorWithDifference(SeedMixer.XorThenSubtract(SeedSourceD.ComputeSeedD() ^ 527758446, GetToken(typeof(SeedSourceF))), SeedMixer.SubtractThenXor(GetToken(typeof(SeedSourceB)) ^ GetToken(typeof(SeedSourceC)), 898475423)));
		}
	}
	sealed class SeedSourceF
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedF()
		{
			return SeedMixer.XorWithDifference(GetToken(typeof(SeedSourceF)), SeedMixer.XorThenSubtract(GetToken(typeof(SeedSourceB)), SeedMixer.SubtractThenXor(GetToken(typeof(SeedSourceD)), SeedMixer.XorWithDifference(GetToken(typeof(SeedSourceE)), SeedMixer.XorThenSubtract(GetToken(typeof(SeedSourceA)), GetToken(typeof(SeedSourceC)))))));
		}
	}
}
/// <summary>
/// List cell that draws a license consumer as three lines: its name, then a label/value row for
/// license type and another for status. It draws nothing when the bound object is not an
/// ILicenseConsumer.
/// </summary>
sealed class LicenseCell : Warehouse.Component.ListView.Cell
{
	public LicenseCell(string name) : base(name)
	{
		comparer = new Warehouse.Data.Model.BasicComparer();
	}
	public override void Render(Warehouse.Component.ListView.CellContext ctx, Gtk.StateType state, Warehouse.Component.ListView.CellPosition position)
	{
		var consumer = this.boundObject as Warehouse.Business.Licensing.ILicenseConsumer;
		if (consumer == null)
			return;
		var style = parentColumn.ParentListView.QueryCellStyle(state, position);
		var y = 4;
		// The layout width is the cell width minus 4 px of padding on each side, converted to
		// Pango units; long text is ellipsized at the end.
		ctx.Layout.Width = (int)((ctx.Area.Width - 8) * Pango.Scale.PangoScale);
		ctx.Layout.FontDescription.Weight = Pango.Weight.Normal;
		ctx.Layout.Ellipsize = Pango.EllipsizeMode.End;
		ctx.Layout.Alignment = Pango.Alignment.Left;
		ctx.Layout.SetMarkup(style.GetMarkup(consumer.Name));
		int w, h;
		ctx.Layout.GetPixelSize(out w, out h);
		ctx.Context.MoveTo(4, y);
		var color = ctx.Theme.Colors.GetWidgetColor(ctx.TextAsForeground ? Warehouse.Component.ListView.GtkColorClass.Foreground : Warehouse.Component.ListView.GtkColorClass.Text, state);
		// Insensitive rows draw at 30% opacity. This source colour stays set for every later
		// ShowLayout call in this method.
		color.A = ctx.Sensitive ? 1 : 0.3;
		ctx.Context.SetSourceRGBA(color.R, color.G, color.B, color.A);
		Warehouse.Component.PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
		y += h + 4;
		var style2 = (Warehouse.Component.PangoStyle)style.Clone();
		style2.Bold = false;
		ctx.Layout.SetMarkup(style2.GetMarkup(Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166704))));
		int w1, w2;
		// Both labels are measured before drawing, so the value column starts at the wider label
		// plus 4 px and the type and status values line up. The h from the second measurement sets
		// the spacing of the next row.
		ctx.Layout.GetPixelSize(out w1, out h);
		ctx.Layout.SetMarkup(style2.GetMarkup(Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166696))));
		ctx.Layout.GetPixelSize(out w2, out h);
		var x = Math.Max(w1, w2) + 4;
		ctx.Layout.SetMarkup(style2.GetMarkup(Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166704))));
		ctx.Context.MoveTo(4, y);
		Warehouse.Component.PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
		// A blank or whitespace-only license type falls back to a translated default.
		var type = string.IsNullOrWhiteSpace(consumer.LicenseType) ? Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166656), ResourceStrings.GetString(475166654)) : consumer.LicenseType;
		ctx.Layout.SetMarkup(style2.GetMarkup(type));
		ctx.Context.MoveTo(4 + x, y);
		Warehouse.Component.PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
		y += h + 4;
		ctx.Layout.SetMarkup(style2.GetMarkup(Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166696))));
		ctx.Context.MoveTo(4, y);
		Warehouse.Component.PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
		var statStyle = (Warehouse.Component.PangoStyle)style2.Clone();
		switch (consumer.Status)
		{
			case Warehouse.Business.Licensing.LicenseConsumerStatus.Invalid:
				// Selected rows keep the style's colour; otherwise Invalid is drawn red and Valid
				// green.
				if (state != Gtk.StateType.Selected) statStyle.Color = Warehouse.Component.Colors.Red;
				ctx.Layout.SetMarkup(statStyle.GetMarkup(Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166611))));
				break;
			case Warehouse.Business.Licensing.LicenseConsumerStatus.Valid:
				if (state != Gtk.StateType.Selected) statStyle.Color = Warehouse.Component.Colors.Green;
				ctx.Layout.SetMarkup(statStyle.GetMarkup(Warehouse.Business.Translator.GetString(ResourceStrings.GetString(475166636))));
				break;
		}
		ctx.Context.MoveTo(4 + x, y);
		Warehouse.Component.PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
	}
	/// <summary>
	/// Returns a height matching Render's layout: one line in the given style, two non-bold lines,
	/// and 16 px of padding (4 above, 4 between each pair of lines, 4 below). With line heights 18
	/// and 16 it returns 18 + 32 + 16 = 66.
	/// </summary>
	public int MeasureHeight(Pango.Layout layout, Warehouse.Component.PangoStyle style)
	{
		layout.SetMarkup(style.GetMarkup(ResourceStrings.GetString(475166595)));
		int w, h;
		layout.GetPixelSize(out w, out h);
		var y = h;
		var style2 = (Warehouse.Component.PangoStyle)style.Clone();
		style2.Bold = false;
		layout.SetMarkup(style2.GetMarkup(ResourceStrings.GetString(475166595)));
		layout.GetPixelSize(out w, out h);
		return y + h * 2 + 16;
	}
}
