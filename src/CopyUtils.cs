/*
 * Copies a directory tree. Copy wraps both paths in DirectoryInfo, and CopyAll creates the target,
 * copies each file, then recurses into each subdirectory.
 */
using System.IO;

public class CopyUtils : UnityEngine.MonoBehaviour {
    public static void Copy(string sourceDirectory, string targetDirectory) {
        var diSource = new DirectoryInfo(sourceDirectory);
        var diTarget = new DirectoryInfo(targetDirectory);

        CopyAll(diSource, diTarget);
    }
 
    public static void CopyAll(DirectoryInfo source, DirectoryInfo target) {
        Directory.CreateDirectory(target.FullName);

        // Copy each file into the new directory.
        foreach (FileInfo fi in source.GetFiles()) {
            // The overwrite flag is true, so files already in the target are replaced instead of
            // raising an exception.
            fi.CopyTo(System.IO.Path.Combine(target.FullName, fi.Name), true);
        }

        // Copy each subdirectory using recursion.
        foreach (DirectoryInfo diSourceSubDir in source.GetDirectories()) {
            DirectoryInfo nextTargetSubDir =
                target.CreateSubdirectory(diSourceSubDir.Name);
            CopyAll(diSourceSubDir, nextTargetSubDir);
        }
    }
}
