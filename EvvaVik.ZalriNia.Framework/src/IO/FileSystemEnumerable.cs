/*
 * Lists the paths of files and directories matching a search pattern under a directory, using the
 * Win32 FindFirstFile/FindNextFile calls, and can recurse into subdirectories. The outer class is
 * both the enumerable and its enumerator, and it keeps a stack of SearchContext objects, one per
 * directory being walked. It pushes the current context when that context reports a subdirectory
 * and pops back to the parent when a context runs out. SearchCondition checks and splits the path
 * and pattern once and is shared by every context and clone. Each SearchContext owns one find
 * handle and, when recursive, walks its subdirectories before its own matching entries. The
 * process error mode is changed during construction and restored in Dispose.
 */
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using EvvaVik.ZalriNia.Framework.Properties;
using System.Runtime.InteropServices;

namespace EvvaVik.ZalriNia.Framework.IO
{
    [DebuggerDisplay("{searchCondition.userPath}{searchCondition.searchCriteria}")]
    internal sealed class FileSystemEnumerable : IEnumerable<string>, IEnumerable, IEnumerator<string>, IDisposable, IEnumerator, ICloneable
    {
        private readonly SearchCondition searchCondition;
        /// <summary>
        /// Created only for AllDirectories searches; stays null otherwise, which MoveNext uses to
        /// end a flat search when the single context runs out.
        /// </summary>
        private readonly Stack<SearchContext> searchContextStack;
        /// <summary>
        /// Records the constructing thread so GetEnumerator hands out this instance only on that
        /// thread.
        /// </summary>
        private readonly int threadId;
        /// <summary>
        /// Stays null when the search cannot run, because the constructor returns before changing
        /// the error mode; Dispose then has nothing to restore.
        /// </summary>
        private readonly NativeMethods.ErrorModes? oldErrorModes;

        /// <summary>
        /// Points at the innermost directory being walked, or null when the condition cannot
        /// search; MoveNext then returns false at once.
        /// </summary>
        private SearchContext searchContext;
        private State state;

        internal FileSystemEnumerable(string path, string searchPattern, SearchOption searchOption, SearchTargets searchTargets)
            : this(new SearchCondition(path, searchPattern, searchOption, searchTargets), State.New)
        {
        }

        /// <summary>
        /// Shared by the public constructor (state New) and Clone (state Initialize); the find
        /// handle is opened here, not on the first MoveNext.
        /// </summary>
        private FileSystemEnumerable(SearchCondition searchCondition, State state)
        {
            this.searchCondition = searchCondition;

            if (state == State.New)
            {
                this.state = State.New;
                this.threadId = Thread.CurrentThread.ManagedThreadId;
            }
            else
            {
                // Only the original instance records a thread id. A clone starts in Initialize, so
                // GetEnumerator on a clone always returns another clone.
                this.state = searchCondition.CanSearch ? state : State.Finish;
            }

            // An empty pattern leaves FullPath null, so no context is made, no handle is opened
            // and the error mode is left unchanged.
            if (!searchCondition.CanSearch)
                return;

            bool isRecursive = searchCondition.SearchOption == SearchOption.AllDirectories;
            // The Dispose delegate is passed only for recursive searches. Contexts treat its
            // presence as the recursion flag and call it to tear down the whole enumerable on an
            // error.
            searchContext = new SearchContext(searchCondition,
                                              searchCondition.FullPath,
                                              searchCondition.UserPath,
                                              isRecursive ? Dispose : (Action)null);
            if (isRecursive)
                searchContextStack = new Stack<SearchContext>();

            // Set before Initialize, because Initialize already calls FindFirstFile.
            oldErrorModes = NativeMethods.SetErrorMode(NativeMethods.ErrorModes.SemFailCriticalErrors);

            // Opens the first search and loads the first match; a missing root directory is raised
            // here, during construction.
            searchContext.Initialize();
        }

        public string Current
        {
            get
            {
                // After MoveNext returns true, this is the entry of the innermost context, already
                // prefixed with the caller's form of the path.
                return this.searchContext.CurrentFileEntry;
            }
        }


        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        /// <summary>
        /// The first call on the creating thread, in state New, returns this instance. Every later
        /// call returns a clone with its own handles, so two foreach loops over one instance do not
        /// share position.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            if (state == State.New && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = searchCondition.CanSearch ? State.Initialize : State.Finish;
                return this;
            }
            else
            {
                return Clone();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Loops until a context yields an entry or the stack empties. Entering a subdirectory or
        /// returning from one does not produce a value by itself.
        /// </summary>
        public bool MoveNext()
        {
            if (searchContext == null)
                return false;
            while (true)
            {
                switch (searchContext.MoveNext())
                {
                    case MoveResult.FileFound:
                        return true;
                    case MoveResult.SubDirectoryFound:
                        // The child context was already opened and primed by the parent's filter,
                        // so its first MoveNext can report its first match.
                        searchContextStack.Push(searchContext);
                        searchContext = searchContext.CurrentSubDirectory;
                        continue;
                    case MoveResult.NoExists:
                        // A flat search has no stack, so the end of its one context ends the
                        // enumeration.
                        if (searchContextStack == null)
                            return false;
                        if (searchContextStack.Count == 0)
                            return false;
                        // The exhausted child is not disposed here; the parent disposes it when it
                        // finds its next subdirectory or moves on to its own entries.
                        searchContext = searchContextStack.Pop();
                        continue;
                }
            }
        }

        /// <summary>
        /// A fresh pass needs another GetEnumerator call, which yields a clone.
        /// </summary>
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }


        public FileSystemEnumerable Clone()
        {
            // Rebuilds from the shared condition, so the clone re-runs FindFirstFile and starts
            // from the beginning, not from this instance's position.
            return new FileSystemEnumerable(this.searchCondition, State.Initialize);
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Also reached through the delegate held by every recursive context when one of them hits
        /// an error.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (searchContextStack != null)
                {
                    // Unwinds to the root context; disposing the root cascades down its
                    // currentSubDirectory chain, closing every nested handle.
                    while (searchContextStack.Count > 0)
                    {
                        searchContext = searchContextStack.Pop();
                    }
                }
                if (searchContext != null)
                    searchContext.Dispose();
            }
            finally
            {
                // Runs even if closing a handle throws, so the error mode is always put back once
                // Dispose has been called.
                state = State.Disposed;
                if (oldErrorModes.HasValue)
                    NativeMethods.SetErrorMode(oldErrorModes.Value);
            }
        }

        /// <summary>
        /// Excludes the "." and ".." entries that FindFirstFile reports in a directory listing, so
        /// recursion never walks into the same directory or its parent.
        /// </summary>
        private static bool IsDir(NativeMethods.Win32FindData findData)
        {
            return (findData.FileAttributes & (uint)FileAttributes.Directory) != 0 &&
                   !findData.FileName.Equals(".") &&
                   !findData.FileName.Equals("..");
        }

        /// <summary>
        /// Any entry without the Directory attribute counts, so "." and ".." never pass as files.
        /// </summary>
        private static bool IsFile(NativeMethods.Win32FindData findData)
        {
            return (findData.FileAttributes & (uint)FileAttributes.Directory) == 0;
        }

        /// <summary>
        /// Set once and never changed afterwards; the root context, every nested context and every
        /// clone read the same instance.
        /// </summary>
        [DebuggerDisplay("{userPath}{searchCriteria}")]
        private sealed class SearchCondition
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly SearchOption searchOption;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string fullPath;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string userPath;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string searchCriteria;
            private readonly bool includeFiles;
            private readonly bool includeDirectories;

            /// <summary>
            /// Example with a current directory of C:\work, path "data" and pattern "logs\*.txt":
            /// fullPath becomes "C:\work\data\logs\", searchCriteria "*.txt", and userPath
            /// "data\logs\". Results therefore keep the caller's relative form.
            /// </summary>
            internal SearchCondition(string path, string searchPattern, SearchOption searchOption, SearchTargets searchTargets)
            {
                this.searchOption = searchOption;
                searchPattern = NormalizeSearchPattern(searchPattern);
                // After trimming, an empty pattern leaves every path null, making CanSearch false
                // and the enumeration empty instead of throwing.
                if (searchPattern.Length == 0)
                    return;
                string fullSearchString = GetFullSearchString(System.IO.Path.GetFullPath(path), searchPattern);
                this.fullPath = EnsureDirectorySeparatorAtLast(System.IO.Path.GetDirectoryName(fullSearchString));
                this.searchCriteria = GetRelativePath(fullSearchString, this.fullPath);

                string searchPatternDirectoryName = System.IO.Path.GetDirectoryName(searchPattern);
                this.userPath = EnsureDirectorySeparatorAtLast(!string.IsNullOrEmpty(searchPatternDirectoryName)
                                                ? System.IO.Path.Combine(path, searchPatternDirectoryName)
                                                : path);

                // Each flag is tested separately, so SearchTargets.All includes both files and
                // directories and None excludes every entry.
                this.includeFiles = (searchTargets & SearchTargets.File) != 0;
                this.includeDirectories = (searchTargets & SearchTargets.Directory) != 0;
            }

            internal bool CanSearch
            {
                get
                {
                    return this.fullPath != null;
                }
            }

            internal SearchOption SearchOption
            {
                get
                {
                    return this.searchOption;
                }
            }

            internal string FullPath
            {
                get
                {
                    return this.fullPath;
                }
            }

            internal string UserPath
            {
                get
                {
                    return this.userPath;
                }
            }

            internal string SearchCriteria
            {
                get
                {
                    return this.searchCriteria;
                }
            }

            /// <summary>
            /// Used only in the entry phase. The subdirectory phase for recursion filters with
            /// IsDir alone, whatever targets were chosen.
            /// </summary>
            internal bool IsResultIncluded(NativeMethods.Win32FindData findData)
            {
                return (this.includeFiles && FileSystemEnumerable.IsFile(findData)) ||
                       (this.includeDirectories && FileSystemEnumerable.IsDir(findData));
            }

            /// <summary>
            /// A trailing separator lets contexts build child paths by plain concatenation of
            /// directory and entry name; null or empty input is returned unchanged.
            /// </summary>
            private static string EnsureDirectorySeparatorAtLast(string path)
            {
                if (!string.IsNullOrEmpty(path) && !IOUtility.IsDirectorySeparator(path[path.Length - 1]))
                {
                    return path + System.IO.Path.DirectorySeparatorChar;
                }
                return path;
            }

            /// <summary>
            /// The pattern "." is widened to "*", so it lists every entry in the directory.
            /// </summary>
            private static string NormalizeSearchPattern(string searchPattern)
            {
                searchPattern = searchPattern.TrimEnd(IOUtility.TrimEndChars);
                if (searchPattern.Equals("."))
                    searchPattern = "*";
                CheckSearchPattern(searchPattern);
                return searchPattern;
            }

            /// <summary>
            /// A pattern that ends in a separator or a volume separator gets "*" appended, so
            /// "sub\" under C:\data searches "C:\data\sub\*".
            /// </summary>
            private static string GetFullSearchString(string fullPath, string searchPattern)
            {
                string fullSearchString = System.IO.Path.Combine(fullPath, searchPattern);
                char lastChar = fullSearchString[fullSearchString.Length - 1];
                if (IOUtility.IsDirectorySeparator(lastChar) || lastChar == System.IO.Path.VolumeSeparatorChar)
                    fullSearchString += '*';
                return fullSearchString;
            }

            /// <summary>
            /// Throws for ".." at the end of the pattern or ".." followed by a separator, so the
            /// pattern cannot step above the starting directory. A ".." inside a name passes:
            /// "a..b" is cut to "b" and the loop ends.
            /// </summary>
            private static void CheckSearchPattern(string searchPattern)
            {
                int index;
                while ((index = searchPattern.IndexOf("..", StringComparison.Ordinal)) != -1)
                {
                    if (index + 2 == searchPattern.Length)
                        throw new ArgumentException(Resources.Argument_InvalidSearchPattern);
                    if (IOUtility.IsDirectorySeparator(searchPattern[index + 2]))
                        throw new ArgumentException(Resources.Argument_InvalidSearchPattern);
                    searchPattern = searchPattern.Substring(index + 2);
                }
            }

            /// <summary>
            /// Relies on targetPath starting with baseDirectoryPath, which holds because fullPath
            /// comes from the directory part of the same full search string; the result is its last
            /// segment.
            /// </summary>
            private static string GetRelativePath(string targetPath, string baseDirectoryPath)
            {
                return targetPath.Substring(baseDirectoryPath.Length);
            }
        }

        /// <summary>
        /// Walks one directory through its own find handle, and in a recursive search holds at most
        /// one open child context.
        /// </summary>
        [DebuggerDisplay("{userPath}")]
        private sealed class SearchContext : IDisposable
        {
            private readonly SearchCondition searchCondition;
            private readonly string fullPath;
            private readonly string userPath;
            /// <summary>
            /// Null for flat searches. In a recursive search it is the enumerable's Dispose, handed
            /// down to every child.
            /// </summary>
            private readonly Action dispose;

#pragma warning disable 649
            /// <summary>
            /// Reassigned by each PrepareToSearch. A recursive context opens one handle for "*" and
            /// later a second one for the search criteria.
            /// </summary>
            private NativeMethods.SafeFindHandle findHandle;
#pragma warning restore 649
            /// <summary>
            /// Starts as Initialized, the default value, which means the first match loaded by
            /// Initialize has not yet been reported.
            /// </summary>
            private SearchState searchState;
            /// <summary>
            /// Holds the filter for the current phase. Besides answering yes or no, the filter
            /// stores the match in currentSubDirectory or currentFileEntry.
            /// </summary>
            private Resolver<NativeMethods.Win32FindData, bool> isResultIncluded;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private SearchContext currentSubDirectory;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string currentFileEntry;

            internal SearchContext(SearchCondition searchCondition, string fullPath, string userPath, Action dispose)
            {
                this.searchCondition = searchCondition;
                this.fullPath = fullPath;
                this.userPath = userPath;
                this.dispose = dispose;
            }

            internal string CurrentFileEntry
            {
                get
                {
                    return this.currentFileEntry;
                }
            }

            internal SearchContext CurrentSubDirectory
            {
                get
                {
                    return this.currentSubDirectory;
                }
            }

            private bool IsRecursive
            {
                get
                {
                    return this.dispose != null;
                }
            }

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe SafeHandle.IsClosed.")]
            public void Dispose()
            {
                try
                {
                    this.findHandle.Dispose();
                }
                finally
                {
                    this.searchState = SearchState.Finish;
                    this.currentFileEntry = null;
                    if (this.currentSubDirectory != null)
                    {
                        try
                        {
                            this.currentSubDirectory.Dispose();
                        }
                        finally
                        {
                            this.currentSubDirectory = null;
                        }
                    }
                }
            }

            #region Move

            /// <summary>
            /// Recursive contexts list subdirectories first; flat ones go straight to the entries
            /// matching the criteria.
            /// </summary>
            internal void Initialize()
            {
                if (IsRecursive)
                    PrepareToSearchSubDirectory(true);
                else
                    PrepareToSearchFileEntry(true);
            }

            internal MoveResult MoveNext()
            {
                switch (searchState)
                {
                    // The first match was loaded by Initialize, so it is reported before any
                    // FindNext call.
                    case SearchState.Initialized:
                        if (this.currentSubDirectory != null)
                        {
                            searchState = SearchState.FindNextDir;
                            return MoveResult.SubDirectoryFound;
                        }
                        if (this.currentFileEntry != null)
                        {
                            searchState = SearchState.FindNextFile;
                            return MoveResult.FileFound;
                        }
                        searchState = SearchState.Finish;
                        break;
                    case SearchState.FindNextDir:
                        // When no subdirectories remain, the last child is released and a second
                        // search for the file criteria is opened.
                        if (FindNext())
                            return MoveResult.SubDirectoryFound;
                        DisposeCurrentSubDirectory();
                        this.currentSubDirectory = null;
                        this.PrepareToSearchFileEntry(false);
                        // If the first entry of the new search was rejected, scanning continues
                        // with FindNext.
                        if (searchState == SearchState.FindNextFile)
                            goto case SearchState.FindNextFile;
                        // The state is still Initialized when the first entry matched and
                        // currentFileEntry already holds it, so it is reported now; Finish means
                        // nothing was found.
                        if (searchState != SearchState.Finish)
                        {
                            searchState = SearchState.FindNextFile;
                            return MoveResult.FileFound;
                        }
                        break;
                    case SearchState.FindNextFile:
                        if (FindNext())
                            return MoveResult.FileFound;
                        searchState = SearchState.Finish;
                        break;
                }
                return MoveResult.NoExists;
            }

            private void PrepareToSearchSubDirectory(bool throwOnPathNotFound)
            {
                // Uses "*" so subdirectories are found even when their names do not match the
                // user's pattern.
                var findData = PrepareToSearch("*", throwOnPathNotFound);
                if (findData == null)
                {
                    // An empty or missing listing skips straight to the entry search, with
                    // path-not-found tolerated.
                    this.PrepareToSearchFileEntry(false);
                    return;
                }
                // Set before the first check so later FindNext calls keep applying the
                // subdirectory filter.
                this.isResultIncluded = IsResultIncludedForSubDirectory;
                if (!IsResultIncludedForSubDirectory(findData))
                    searchState = SearchState.FindNextDir;
            }

            private void PrepareToSearchFileEntry(bool throwOnPathNotFound)
            {
                // If nothing is found, the context finishes with no entries.
                var findData = PrepareToSearch(searchCondition.SearchCriteria, throwOnPathNotFound);
                if (findData == null)
                {
                    searchState = SearchState.Finish;
                    return;
                }
                this.isResultIncluded = IsResultIncludedForFileEntry;
                if (!IsResultIncludedForFileEntry(findData))
                    searchState = SearchState.FindNextFile;
            }

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe Marshal.GetLastWin32Error().")]
            private NativeMethods.Win32FindData PrepareToSearch(string searchCriteria, bool throwOnPathNotFound)
            {
                var findData = new NativeMethods.Win32FindData();
                this.findHandle = NativeMethods.FindFirstFile(this.fullPath + searchCriteria, findData);

                if (this.findHandle.IsInvalid)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    this.findHandle.Dispose();

                    switch (lastError)
                    {
                        case Errors.ERROR_FILE_NOT_FOUND:
                        case Errors.ERROR_NO_MORE_FILES:
                            break;
                        case Errors.ERROR_PATH_NOT_FOUND:
                            if (!throwOnPathNotFound)
                                break;
                            goto default;
                        default:
                            this.ThrowException(lastError, this.fullPath);
                            break;
                    }
                    return null;
                }
                return findData;
            }

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe Marshal.GetLastWin32Error().")]
            private bool FindNext()
            {
                var findData = new NativeMethods.Win32FindData();
                while (NativeMethods.FindNextFile(this.findHandle, findData))
                {
                    if (this.isResultIncluded(findData))
                        return true;
                }

                int lastError = Marshal.GetLastWin32Error();
                this.findHandle.Dispose();

                switch (lastError)
                {
                    case Errors.ERROR_SUCCESS:
                    case Errors.ERROR_FILE_NOT_FOUND:
                    case Errors.ERROR_NO_MORE_FILES:
                        break;
                    default:
                        this.ThrowException(lastError, this.fullPath);
                        break;
                }
                return false;
            }

            /// <summary>
            /// Builds and initializes the child at once, so the child's first match is ready and
            /// its open errors surface now. The previous child is disposed first, so at most one
            /// child is open.
            /// </summary>
            private bool IsResultIncludedForSubDirectory(NativeMethods.Win32FindData findData)
            {
                if (!IsDir(findData))
                    return false;
                DisposeCurrentSubDirectory();
                this.currentSubDirectory = new SearchContext(
                        this.searchCondition,
                        this.fullPath + findData.FileName + System.IO.Path.DirectorySeparatorChar,
                        this.userPath + findData.FileName + System.IO.Path.DirectorySeparatorChar,
                        this.dispose);
                this.currentSubDirectory.Initialize();
                return true;
            }

            private void DisposeCurrentSubDirectory()
            {
                if (this.currentSubDirectory != null)
                    this.currentSubDirectory.Dispose();
            }


            /// <summary>
            /// Applies the file and directory targets; a match is stored as the caller's path plus
            /// the entry name.
            /// </summary>
            private bool IsResultIncludedForFileEntry(NativeMethods.Win32FindData findData)
            {
                if (!this.searchCondition.IsResultIncluded(findData))
                    return false;
                this.currentFileEntry = this.userPath + findData.FileName;
                return true;
            }
            #endregion

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe SafeHandle.IsClosed.")]
            private void ThrowException(int errorCode, string path)
            {
                if (this.dispose != null)
                {
                    this.dispose();
                }
                else
                {
                    try
                    {
                        if (this.findHandle != null)
                            this.findHandle.Dispose();
                    }
                    finally
                    {
                        this.searchState = SearchState.Finish;
                        this.currentFileEntry = null;
                    }
                }
                IOUtility.ThrowWinIOError(errorCode, path);
            }

            /// <summary>
            /// Initialized is the default value, so a newly built context starts there without an
            /// explicit assignment.
            /// </summary>
            private enum SearchState
            {
                Initialized = default(int),
                FindNextDir,
                FindNextFile,
                Finish
            }
        }

        private enum MoveResult
        {
            NoExists = default(int),
            FileFound,
            SubDirectoryFound
        }

        /// <summary>
        /// Bit flags; the All value is File and Directory combined.
        /// </summary>
        [Flags]
        internal enum SearchTargets
        {
            None = default(int),
            File = 1 << 0,
            Directory = 1 << 1,
            All = File | Directory
        }

        /// <summary>
        /// New is the default value. Disposed is set by Dispose even when closing the handles
        /// fails.
        /// </summary>
        private enum State
        {
            New = default(int),
            Initialize,
            Finish,
            Disposed = -1
        }
    }
}
