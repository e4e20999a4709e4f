// Stand-in for the LZMA/7zip plug-in: hands 7z extraction on to p7zip-full's 7z command; 1 when done, else 7z's exit code negated.
using System.Diagnostics;

public static class lzma {
    public static int doDecompress7zip(string archive, string outFolder, bool reportProgress, bool fullPaths, string entry, int[] progress) {
        ProcessStartInfo psi = new ProcessStartInfo("7z") { RedirectStandardOutput = true };
        foreach (string arg in new[] { fullPaths ? "x" : "e", "-y", "-o" + outFolder, archive }) psi.ArgumentList.Add(arg);

        Process p = Process.Start(psi);
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return p.ExitCode == 0 ? 1 : -p.ExitCode;
    }
}
