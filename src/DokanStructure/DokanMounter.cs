/*
 * Runs a Dokan file system on a background thread that serves the configured root directories
 * under the chosen drive letter; Mount stores the options the thread reads, and Unmount asks Dokan
 * to release the drive and waits for that thread to end.
 */
using System;
using System.Linq;

namespace CueMounter.DokanStructure {
	public class DokanMounter {
		public DokanMounter() {
		}
		private DokanMountOptions currentOptions;

		private System.Threading.Thread MountThread;

		private void MountThreadProc() {
			Dokan.DokanOptions dokanOptions = new Dokan.DokanOptions();
			dokanOptions.DriveLetter = currentOptions.DriveLetter;
			dokanOptions.ThreadCount = 1;
			dokanOptions.VolumeLabel = "Cue Mounter";
			var operations = new DokanDirectoryOperations(currentOptions.RootDirectories);
			Dokan.DokanNet.DokanMain(dokanOptions, new DokanOperationsDebugProxy(operations));
		}

		public bool IsMounted {
			get {
				return this.MountThread != null;
			}
		}

		public void Mount(DokanMountOptions options) {
			if(this.IsMounted) {
				Unmount();
			}
			// The options must be set before the thread starts, since MountThreadProc reads them
			// there.
			currentOptions = options;
			this.MountThread = new System.Threading.Thread(this.MountThreadProc);
			this.MountThread.Start();
		}

		public DokanMountOptions CurrentOptions {
			get {
				return currentOptions;
			}
		}

		public void Unmount() {
			if (this.MountThread == null) throw new InvalidOperationException("Can't unmount something that's not mounted");
			Dokan.DokanNet.DokanUnmount(currentOptions.DriveLetter);
			// DokanUnmount is repeated every 50 ms until the mount thread exits, that is, until
			// DokanMain has returned.
			while(true) {
				if (this.MountThread.Join(50)) {
					this.MountThread = null;
					break;
				}else
					Dokan.DokanNet.DokanUnmount(currentOptions.DriveLetter);
			}
			currentOptions = null;
		}
	}
}
