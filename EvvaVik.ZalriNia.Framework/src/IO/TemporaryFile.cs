/*
 * Obtains a fresh file path from NativeMethods.GetTempFileName, renames the file when a
 * non-default extension is asked for, and deletes it on Dispose or finalization unless
 * DeleteOnDispose is set to false. The shorter constructors chain down to the full one, filling in
 * the system temp path, prefix "tmp" and extension "tmp". Callers read the result through Path.
 */
namespace EvvaVik.ZalriNia.Framework.IO {
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using System.Text;
	using EvvaVik.ZalriNia.Framework.Diagnostics;
	using EvvaVik.ZalriNia.Framework.Properties;

	public class TemporaryFile : IDisposable {
		private const string DefaultPrefix = "tmp";
		private const string DefaultExtension = "tmp";

		/// <summary>
		/// Assigned once in the constructor when it succeeds; Dispose still checks it for null
		/// before deleting.
		/// </summary>
		private readonly string path;
		private bool deleteOnDispose = true;
		private bool alreadyDisposed;

		public TemporaryFile()
			: this( System.IO.Path.GetTempPath() ) {
		}

		public TemporaryFile( string directory )
			: this( directory, DefaultPrefix ) {
		}

		public TemporaryFile( string directory, string prefix )
			: this( directory, prefix, DefaultExtension ) {
		}

		[SuppressMessage( "Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe Marshal.GetLastWin32Error()." )]
		public TemporaryFile( string directory, string prefix, string extension ) {
			if ( directory == null ) {
				throw new ArgumentNullException( "directory" );
			}

			if ( directory.Length == 0 ) {
				throw new ArgumentException( Resources.Argument_EmptyDirectory, "directory" );
			}

			if ( prefix == null ) {
				throw new ArgumentNullException( "prefix" );
			}

			// The prefix must be exactly three characters, so "ab" and "abcd" are both rejected.
			if ( prefix.Length != 3 ) {
				throw new ArgumentException( Resources.Argument_TemporaryFile_PrefixMustThreeChar, "prefix" );
			}

			// Loops only when the rename below fails, asking for a new name on each pass; any
			// other outcome leaves through a break or an exception.
			while ( true ) {
				var builder = new StringBuilder( 260 );

				if ( NativeMethods.GetTempFileName( directory, prefix, 0, builder ) == 0 ) {
					var errorCode = Marshal.GetLastWin32Error();

					// Error code 267 gets its own IOException; the directory is added to the
					// system message unless that message already contains it.
					if ( errorCode == 267 ) {
						var message = NativeMethods.GetWin32ErrorMessage( errorCode );

						if ( ( message == null ) || !message.Contains( directory ) ) {
							message = Utility.Format( Resources.IO_TemporaryFile_CannotCreate, message, directory );
						}

						throw new IOException( message, errorCode );
					}

					IOUtility.ThrowWinIOError( errorCode, directory );
					break;
				}

				var tempPath = builder.ToString();

				// ChangeExtension adds the dot when it is missing, so extension "log" turns
				// "C:\t\a.tmp" into "C:\t\a.log".
				if ( extension != DefaultExtension ) {
					var renamedPath = System.IO.Path.ChangeExtension( tempPath, extension );

					try {
						File.Move( tempPath, renamedPath );
					}
					catch ( IOException ) {
						// An IOException from the move, for example when the renamed path already
						// exists, starts the loop over with a newly generated name.
						continue;
					}

					tempPath = renamedPath;
				}

				this.path = tempPath;
				break;
			}
		}

		/// <summary>
		/// Deletes the file if Dispose was never called.
		/// </summary>
		~TemporaryFile() {
			this.Dispose( false );
		}

		public string Path {
			get { return this.path; }
		}

		public bool DeleteOnDispose {
			get { return this.deleteOnDispose; }
			set { this.deleteOnDispose = value; }
		}

		public void Dispose() {
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		[SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging." )]
		protected virtual void Dispose( bool disposing ) {
			if ( !this.alreadyDisposed ) {
				if ( this.deleteOnDispose && ( this.path != null ) ) {
					try {
						File.Delete( this.path );
					}
					catch ( Exception ex ) {
						Logging.IO.Warning( LoggingTargets.Trace, Logging.IOTemporaryFileCannotDispose, Resources.Log_IO_TemporaryFile_CannotDispose, this.path, ex.GetType().Name, ex.Message, ex.StackTrace );
					}
				}

				this.alreadyDisposed = true;
			}
		}
	}
}
