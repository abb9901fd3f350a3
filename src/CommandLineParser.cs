using System.Globalization;
using Obrotro.Settings.Common.Models;

namespace ZaltaTor
{
    /// <summary>
    /// The command line: <c>ZaltaTor.exe &lt;EntryPoint&gt; [--parent &lt;hwnd&gt;] [--session-name &lt;name&gt;]
    /// [--session-id &lt;id&gt;] [--session-type &lt;type&gt;] [--category &lt;name&gt;]</c>.
    /// Parsing runs before the logger exists, so what it could not use is kept in
    /// <see cref="Warnings"/> for the caller to log.
    /// </summary>
    public sealed class CommandLineParser
    {
        /// <summary>The command line of this process, once <see cref="Parse"/> has run.</summary>
        public static CommandLineParser? Current { get; private set; }

        public SettingsEntryPoint EntryPoint { get; private set; } = SettingsEntryPoint.Caw;

        /// <summary>The Receiver window to parent to; zero when none was given.</summary>
        public IntPtr ParentHwnd { get; private set; }

        public string? SessionName { get; private set; }

        public string? SessionId { get; private set; }

        public string? SessionType { get; private set; }

        public string? SelectedCategory { get; private set; }

        public List<string> Warnings { get; } = new List<string>();

        /// <summary>
        /// Parses the arguments and makes the result <see cref="Current"/>. A missing or unknown entry
        /// point falls back to Caw; an unknown option, a missing option value or a bad handle is
        /// skipped. Each of these adds a warning.
        /// </summary>
        public static CommandLineParser Parse(string[] args)
        {
            var result = new CommandLineParser();

            var first = args.Length > 0 ? args[0] : null;
            // Only a constant name counts; Enum.TryParse would also take a number.
            var entryPointName = Enum.GetNames<SettingsEntryPoint>()
                .FirstOrDefault(name => string.Equals(name, first, StringComparison.OrdinalIgnoreCase));
            if (entryPointName != null)
            {
                result.EntryPoint = Enum.Parse<SettingsEntryPoint>(entryPointName);
            }
            else
            {
                result.Warnings.Add($"Unknown or missing entry point '{first}'; using {SettingsEntryPoint.Caw}.");
            }

            // The options follow the entry point; a first argument that is an option is read as one.
            var start = first != null && !first.StartsWith("--", StringComparison.Ordinal) ? 1 : 0;
            for (var i = start; i < args.Length; i++)
            {
                var option = args[i];
                if (i + 1 >= args.Length)
                {
                    result.Warnings.Add($"Option '{option}' has no value; ignored.");
                    break;
                }
                var value = args[++i];
                switch (option.ToLowerInvariant())
                {
                    case "--parent":
                        if (TryParseHandle(value, out var handle)) result.ParentHwnd = handle;
                        else result.Warnings.Add($"Bad parent window handle '{value}'; ignored.");
                        break;
                    case "--session-name":
                        result.SessionName = value;
                        break;
                    case "--session-id":
                        result.SessionId = value;
                        break;
                    case "--session-type":
                        result.SessionType = value;
                        break;
                    case "--category":
                        result.SelectedCategory = value;
                        break;
                    default:
                        result.Warnings.Add($"Unknown option '{option}'; ignored.");
                        break;
                }
            }

            Current = result;
            return result;
        }

        /// <summary>A window handle in decimal or in hexadecimal with a 0x prefix.</summary>
        private static bool TryParseHandle(string text, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            long value;
            var parsed = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.TryParse(text.AsSpan(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)
                : long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            if (!parsed) return false;
            handle = new IntPtr(value);
            return true;
        }
    }
}
