/*
 * Holds one ADODB connection and one WellView I/O object, of the 3.0 or the 3.1 kind, and releases
 * them together. CreateWellViewIOObject always releases earlier objects before opening a new
 * connection. DisposeWellViewIOObject removes the I/O object's wells, releases the COM object,
 * closes the connection and forces a garbage collection. Constructing the wrapper also sweeps the
 * user logs folder for files whose names start with WVpce, writes each non-empty line to the error
 * log and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Teldera.Utility;
using pceIO21wv300;
using System.Runtime.InteropServices;
using ADODB;
using pceIO21wv310;

namespace Teldera.Plugin.DataSource.PelotonWellView {
    public class WellViewIOWrapper {

        private static readonly ILog _log = LogManager.GetLogger(typeof(WellViewIOWrapper));

        /// <summary>
        /// At most one of this field and m_wellViewIO31 is set at a time, chosen by the version
        /// passed to CreateWellViewIOObject.
        /// </summary>
        private wvIOObj300 m_wellViewIO = null;
        private wvIOObj310 m_wellViewIO31 = null;
        private Connection m_wellviewConn = null;

        public WellViewIOWrapper() {
            mDeleteLegacyLogs();
        }
        
        public wvIOObj300 WellViewIO {
            get { return this.m_wellViewIO; }
        }

        public wvIOObj310 WellViewIO31 {
            get { return this.m_wellViewIO31; }
        }

        /// <summary>
        /// Opens the ADODB connection and creates the I/O object of the given version on it,
        /// releasing any previous one first. An unsupported version throws NotSupportedException.
        /// </summary>
        public void CreateWellViewIOObject(string connectionString, string username, string password, WellViewVersion version) {
            // Because release comes first, even an unsupported version leaves the wrapper empty,
            // with both properties null.
            this.DisposeWellViewIOObject();
            if (version != WellViewVersion.WellView300 && version != WellViewVersion.WellView310) {
                throw new NotSupportedException("The WellView database version is not supported.");
            }

            this.m_wellviewConn = new Connection();
            this.m_wellviewConn.Open(connectionString, username, password, -1);
            if (version == WellViewVersion.WellView300) {
                this.m_wellViewIO = new wvIOObj300();
                this.m_wellViewIO.Init(this.m_wellviewConn);
            } else {
                this.m_wellViewIO31 = new wvIOObj310();
                this.m_wellViewIO31.Init(this.m_wellviewConn);
            }
        }

        public void DisposeWellViewIOObject() {
            try {
                if (this.m_wellViewIO != null) {
                    // WellCount is read once when the loop starts, so Remove is called exactly
                    // that many times, each with a null name reference; for example, 3 wells give
                    // 3 calls.
                    for (int i = this.m_wellViewIO.WellCount; i > 0; --i) {
                        string vWellName = null;
                        this.m_wellViewIO.Remove(ref vWellName);
                    }
                    // ReleaseComObject runs only on a real COM wrapper and drops its reference
                    // now, instead of waiting for finalization.
                    if (Marshal.IsComObject(this.m_wellViewIO)) Marshal.ReleaseComObject(this.m_wellViewIO);
                    this.m_wellViewIO = null;
                }

                if (this.m_wellViewIO31 != null) {
                    for (int i = this.m_wellViewIO31.WellCount; i > 0; --i) {
                        string vsWellName = null;
                        this.m_wellViewIO31.Remove(ref vsWellName);
                    }
                    if (Marshal.IsComObject(this.m_wellViewIO31)) Marshal.ReleaseComObject(this.m_wellViewIO31);
                    this.m_wellViewIO31 = null;
                }

                if (this.m_wellviewConn != null) {
                    this.m_wellviewConn.Close();
                }

            } catch (System.Exception e) {
                _log.Error("", e);

            } finally {
                // The connection reference is dropped even when Close or a release step threw, and
                // the forced collection lets the runtime finalize any remaining COM wrappers.
                this.m_wellviewConn = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Same as DisposeWellViewIOObject; CreateWellViewIOObject can still be called afterwards.
        /// </summary>
        public void Dispose() {
            this.DisposeWellViewIOObject();
        }

        private void mDeleteLegacyLogs() {
            try {
                FileInfo fiFile;
                foreach (string sFileName in Directory.GetFiles(ApplicationPaths.UserLogsFolder)) {
                    fiFile = new FileInfo(sFileName);
                    // StartsWith here is case-sensitive, so a file named with a different case is
                    // not picked up.
                    if (fiFile.Name.StartsWith("WVpce") ) {
                        this.mo_readAndDeleteLogFile(sFileName);
                    }
                }
            } catch (System.Exception e) {
                _log.Error("", e);
            }
        }

        private void mo_readAndDeleteLogFile(string a_WellViewFilePath) {
            if (!File.Exists(a_WellViewFilePath)) {
                return;
            }

            try {
                // FileShare.ReadWrite lets the file be read even while another process still has
                // it open for writing.
                using (FileStream fs = new FileStream(a_WellViewFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    using (StreamReader sr = new StreamReader(fs)) {
                        while (!sr.EndOfStream) {
                            string line = sr.ReadLine();
                            if (!StringUtility.IsNullOrEmpty(line)) {
                                _log.Error("WellView IO Error: " + line);
                            }
                        }
                    }
                }

            } catch {
            } finally {
                // Deletion runs whether or not reading succeeded. An exception from Delete escapes
                // to mDeleteLegacyLogs, which logs it and ends the sweep for the remaining files.
                File.Delete(a_WellViewFilePath);
            }
        }



    }
}
