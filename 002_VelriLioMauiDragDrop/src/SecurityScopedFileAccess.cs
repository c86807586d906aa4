/*
 * Keeps byte-array bookmarks keyed by path, with files and folders tracked apart, behind a static
 * facade over a replaceable IBookmarkStorage. Each public file or folder call forwards to Storage
 * with the matching isFolder flag, so one path can hold both a file entry and a folder entry. The
 * default in-memory store normalizes paths before use and ignores blank ones, so lookups, removals
 * and renames match only after trimming.
 */
using System;
using System.Collections.Concurrent;

namespace VelriLio.Maui.DragDrop;

public static class SecurityScopedFileAccess
{
    /// <summary>
    /// Shared by all callers; assigning a new store sends every later call to it, and entries held
    /// by the previous store are not carried over.
    /// </summary>
    public static IBookmarkStorage Storage { get; set; } = new InMemoryBookmarkStorage();

    public static bool HasOriginal(string workingPath) => Storage.Has(isFolder: false, workingPath);

    public static void Register(string workingPath, byte[] bookmark) => Storage.Set(isFolder: false, workingPath, bookmark);

    public static void Unregister(string workingPath) => Storage.Remove(isFolder: false, workingPath);

    /// <summary>
    /// Returns false when nothing was registered under the old path or when both paths normalize to
    /// the same key.
    /// </summary>
    public static bool FollowRename(string oldWorkingPath, string newWorkingPath) =>
        Storage.Move(isFolder: false, oldWorkingPath, newWorkingPath);

    public static void RegisterFolder(string folderPath, byte[] bookmark) => Storage.Set(isFolder: true, folderPath, bookmark);

    public static bool HasFolder(string folderPath) => Storage.Has(isFolder: true, folderPath);

    public static bool CaptureBookmark(string path, bool isFolder = false) => false;

    public static IDisposable BeginFolderAccess(string folderPath) => BeginAccess(folderPath, isFolder: true);

    public static IDisposable BeginFileAccess(string filePath) => BeginAccess(filePath, isFolder: false);

    private static IDisposable BeginAccess(string path, bool isFolder) => NullScope.Instance;

    public static bool SyncBackToOriginal(string workingPath) => true;

    private sealed class NullScope : IDisposable
    {
        /// <summary>
        /// One shared instance whose Dispose does nothing, so it can be handed out by every call
        /// without a new allocation.
        /// </summary>
        public static readonly NullScope Instance = new();

        public void Dispose()
        {
        }
    }

    private sealed class InMemoryBookmarkStorage : IBookmarkStorage
    {
        /// <summary>
        /// Ordinal comparison makes keys case-sensitive, so paths differing only in letter case are
        /// separate entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> _files = new(StringComparer.Ordinal);
        private readonly ConcurrentDictionary<string, byte[]> _folders = new(StringComparer.Ordinal);

        private ConcurrentDictionary<string, byte[]> Map(bool isFolder) => isFolder ? _folders : _files;

        /// <summary>
        /// Trims surrounding whitespace and trailing separators, so " C:\docs\ " and "C:\docs"
        /// share the key "C:\docs"; a null or whitespace path, or one made only of separators such
        /// as "/", yields an empty key that every method rejects.
        /// </summary>
        private static string Key(string path) => string.IsNullOrWhiteSpace(path) ? string.Empty : path.Trim().TrimEnd('/', '\\');

        public bool TryGet(bool isFolder, string path, out byte[] bookmark)
        {
            // On any failed lookup the out value is an empty array, never null.
            bookmark = Array.Empty<byte>();
            string key = Key(path);
            if (key.Length == 0 || !Map(isFolder).TryGetValue(key, out byte[]? value) || value is null)
                return false;

            bookmark = value;
            return true;
        }

        public void Set(bool isFolder, string path, byte[] bookmark)
        {
            string key = Key(path);
            // Blank paths and null or empty bookmarks are dropped silently, so Has stays false for
            // that path afterwards.
            if (key.Length == 0 || bookmark is null || bookmark.Length == 0)
                return;

            // Indexer assignment overwrites any bookmark already stored under the key.
            Map(isFolder)[key] = bookmark;
        }

        public void Remove(bool isFolder, string path)
        {
            string key = Key(path);
            if (key.Length == 0)
                return;

            Map(isFolder).TryRemove(key, out _);
        }

        public bool Has(bool isFolder, string path) => TryGet(isFolder, path, out _);

        public bool Move(bool isFolder, string fromPath, string toPath)
        {
            string fromKey = Key(fromPath);
            string toKey = Key(toPath);
            if (fromKey.Length == 0 || toKey.Length == 0 || fromKey == toKey)
                return false;

            // Removing first means a missing source leaves the target untouched; an existing
            // bookmark at the target key is overwritten.
            if (!Map(isFolder).TryRemove(fromKey, out byte[]? value) || value is null)
                return false;

            Map(isFolder)[toKey] = value;
            return true;
        }
    }
}
