/*
 * Gives tests registry changes that undo themselves. Each Set or Hide records an undo action, and
 * Dispose runs them newest first, so stacked changes to one value unwind to the original.
 * RegistryCollection names the xUnit collection the registry tests join, so they never run in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[CollectionDefinition("Registry")]
public class RegistryCollection { }

/// <summary>
/// Sets (or, with null, removes) registry values for one test and puts back what was there on
/// Dispose, deleting the keys it had to create.
/// </summary>
sealed class RegistryScope : IDisposable
{
    private readonly List<Action> undo = new List<Action>();

    public RegistryScope Set(RegistryKey root, string path, string name, string value)
    {
        string created = null;
        string[] parts = path.Split('\\');
        // Finds the shallowest missing key. For A\B\C where only A exists, created is "A\B", and
        // undo deletes that whole tree.
        for (int i = 1; i <= parts.Length && created == null; i++)
        {
            string sub = string.Join("\\", parts, 0, i);
            using (RegistryKey k = root.OpenSubKey(sub)) if (k == null) created = sub;
        }
        using (RegistryKey key = root.CreateSubKey(path))
        {
            object old = key.GetValue(name);
            // A null name means the key's default value. A missing value is not an error.
            if (value == null) key.DeleteValue(name ?? "", false);
            else key.SetValue(name, value);
            undo.Add(() =>
            {
                // If this call created keys, the whole created tree is removed; otherwise the old
                // value is written back or deleted.
                if (created != null) root.DeleteSubKeyTree(created, false);
                else using (RegistryKey k = root.OpenSubKey(path, true))
                    if (old != null) k.SetValue(name, old); else k.DeleteValue(name ?? "", false);
            });
        }
        return this;
    }

    public RegistryScope Lm(string path, string name, string value)
    {
        return Set(Registry.LocalMachine, path, name, value);
    }

    /// <summary>Deletes a key tree for the test and puts it back on Dispose.</summary>
    public RegistryScope Hide(RegistryKey root, string path)
    {
        // The snapshot is taken before deletion, so the restore brings back the values and subkeys
        // that existed.
        undo.Add(Saved(root, path));
        root.DeleteSubKeyTree(path, false);
        return this;
    }

    static Action Saved(RegistryKey root, string path)
    {
        using (RegistryKey key = root.OpenSubKey(path))
        {
            if (key == null) return () => { };
            // Values and nested snapshots are captured now, while the key is open, not when the
            // restore runs.
            var values = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            var subkeys = key.GetSubKeyNames().Select(s => Saved(root, path + "\\" + s)).ToList();
            return () =>
            {
                // The key is recreated before its subkeys are restored beneath it.
                using (RegistryKey k = root.CreateSubKey(path)) foreach (var v in values) k.SetValue(v.Key, v.Value);
                subkeys.ForEach(restore => restore());
            };
        }
    }

    public void Dispose()
    {
        // Newest first, so an earlier snapshot or old value wins over later changes to the same
        // place.
        for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
    }
}
