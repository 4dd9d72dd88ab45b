/*
 * Holds the flags recorded for a file that is waiting to be handled around its close. It is a
 * plain property bag with no logic: the defaults are a null name, false flags and zero close
 * attempts, and callers read and write every field directly.
 */
using IW = Com.weldaVo.WorkOfficeAddIn.Interfaces;

namespace Com.weldaVo.WorkOfficeAddIn
{
	class PendingDoc : IW.IPendingFile
	{
		private int _closeAttempts = 0;
		private string _fullName = null;
		private bool _readOnly = false;
		private bool _syncFileModifyTime = false;
		private bool _forceAutoversionAfterClose = false;
		private bool _newVersionOrDocument = false;
		private bool _resetClipboard = false;

		#region IPendingFile Members

		/// <summary>
		/// This property is internal, unlike the other public properties, so only code in this
		/// assembly can read or change the count.
		/// </summary>
		internal int CloseAttempts
		{
			get { return _closeAttempts; }
			set { _closeAttempts = value; }
		}

		public string FullName
		{
			get
			{
				return _fullName;
			}
			set
			{
				_fullName = value;
			}
		}

		public bool ReadOnly
		{
			get
			{
				return _readOnly;
			}
			set
			{
				_readOnly = value;
			}
		}

		public bool SyncFileModifyTime
		{
			get
			{
				return _syncFileModifyTime;
			}
			set
			{
				_syncFileModifyTime = value;
			}
		}

		public bool ForceAutoversionAfterClose
		{
			get
			{
				return _forceAutoversionAfterClose;
			}
			set
			{
				_forceAutoversionAfterClose = value;
			}
		}

		public bool NewVersionOrDocument
		{
			get
			{
				return _newVersionOrDocument;
			}
			set
			{
				_newVersionOrDocument = value;
			}
		}

		public bool ResetClipboard
		{
			get
			{
				return _resetClipboard;
			}
			set
			{
				_resetClipboard = value;
			}
		}

		#endregion
	}
}
