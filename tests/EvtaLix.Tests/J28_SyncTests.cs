/*
 * Scans the plugin's source tree for every NetworkingManager.RPC and RPC_Others call and checks
 * that the named method exists in the built assembly, is static, carries UnboundRPC and accepts
 * the number of arguments sent. Files listed under Compile Remove in the project file and files
 * under obj folders are skipped.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnboundLib.Networking;
using Xunit;

[Collection("Plugin")]
public class J28_SyncTests
{
    // src/ next to tests/, found from this file's own path at build time.
    static string SrcDir([CallerFilePath] string here = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "src"));

    // Top-level arguments after the method name; a `new object[] { … }` counts its items.
    static int Count(string tail)
    {
        tail = tail.Trim();
        if (tail.Length == 0) return 0;
        // The tail starts with the comma after the method name; for example ", new object[] { x,
        // f(y, z) }" becomes " x, f(y, z) ", which has one top-level comma and counts 2.
        tail = tail.Substring(1).Trim();
        Match arr = Regex.Match(tail, @"^new\s+object\[\]\s*\{(.*)\}$", RegexOptions.Singleline);
        if (arr.Success) tail = arr.Groups[1].Value;
        // n starts at 1 because a non-empty list has one more argument than top-level commas;
        // commas inside calls, indexers or initialisers raise depth first and are not counted.
        int depth = 0, n = 1;
        foreach (char ch in tail)
            if ("([{".IndexOf(ch) >= 0) depth++;
            else if (")]}".IndexOf(ch) >= 0) depth--;
            else if (ch == ',' && depth == 0) n++;
        return n;
    }

    [Fact]
    public void Every_networking_rpc_the_built_code_sends_names_an_unbound_rpc_method_taking_what_is_sent()
    {
        string src = SrcDir();
        var excluded = Regex.Matches(File.ReadAllText(Path.Combine(src, "EvtaLix.csproj")), "<Compile Remove=\"([^\"]+)\"")
            .Select(m => Path.GetFullPath(Path.Combine(src, m.Groups[1].Value))).ToHashSet();
        // Captures the type name, the method given by nameof or a string literal, and everything
        // from the first argument comma up to the closing parenthesis before the semicolon.
        var call = new Regex(@"NetworkingManager\.RPC(?:_Others)?\(\s*typeof\(([\w.]+)\)\s*,\s*(?:nameof\(([\w.]+)\)|""(\w+)"")\s*(,[^;]*)?\)\s*;");
        var types = typeof(EvtaLix.Plugin).Assembly.GetTypes();
        var faults = new System.Collections.Generic.List<string>();
        int calls = 0;
        foreach (string f in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
        {
            if (excluded.Contains(Path.GetFullPath(f)) || f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)) continue;
            foreach (Match m in call.Matches(File.ReadAllText(f)))
            {
                calls++;
                string type = m.Groups[1].Value.Split('.').Last();
                string name = m.Groups[2].Success ? m.Groups[2].Value.Split('.').Last() : m.Groups[3].Value;
                int sent = Count(m.Groups[4].Value);
                // Handlers are matched by simple type and method name only, and the call passes if
                // any of them accepts between its required and its total parameter counts.
                var handlers = types.Where(t => t.Name == type)
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(h => h.Name == name && h.GetCustomAttribute<UnboundRPC>() != null).ToList();
                if (!handlers.Any(h => sent <= h.GetParameters().Length && sent >= h.GetParameters().Count(p => !p.HasDefaultValue)))
                    faults.Add($"{Path.GetFileName(f)}: {type}.{name} with {sent} argument(s)");
            }
        }
        // The lower bound makes the test fail if the pattern or the path stops finding calls,
        // instead of passing on an empty scan.
        Assert.True(calls > 150, "calls found: " + calls);
        Assert.Empty(faults);
    }
}
