/*
 * Shares a fixed pool of surfaces between a render side and a present side through one locked
 * stack. LockRender takes a surface or returns null at once, and UnLockRender returns it marked
 * presented and signals the event. LockPresent blocks until a surface is in the stack, and
 * UnLockPresent returns it unmarked and raises ImageUpdated. Release waits for every surface to
 * come back, then drops their COM pointers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;


namespace SelleVan.Editing
{
    /// <summary>
    /// assist surface swap
    /// </summary>
    public class PresentHelper
    {
        public EventHandler ImageUpdated;
        public PresentHelper(int num)
        {
            _surfaces = new Stack<SurfaceInfo>();
            for (int i = 0; i < num; ++i)
            {
                _surfaces.Push(new SurfaceInfo());
            }
            // The pool size is fixed here; Release compares the stack count with it to know that
            // every surface is back.
            _surfacesNum = _surfaces.Count;
            _event = new AutoResetEvent(true);
        }

        public int SurfaceNum
        {
            get
            {
                return _surfacesNum;
            }
        }

        public void Initialize(IntPtr[] surfaces)
        {
            // Pointers are assigned in stack order, top first, and only while no surface is taken
            // out, because the array length must equal the current count.
            if (surfaces.Length != _surfaces.Count)
            {
                throw new ArgumentException("surface num invalid!");
            }

            int i = 0;
            foreach (var item in _surfaces)
            {
                item.Surface = surfaces[i];
                ++i;
            }
        }

		public void Release()
		{
		    var num = 0;
            lock(_surfaces)
            {
                num = _surfaces.Count;
                if(num != _surfacesNum)
                {
                    _event.Reset();
                }
            }

			// UnLockRender and UnLockPresent set the event, so this loop, like the one in LockPresent,
			// moves on only after a surface comes back from either side.
			while(num != _surfacesNum)
			{
				_event.WaitOne();

				lock(_surfaces)
				{
					num = _surfaces.Count;
					if(num != _surfacesNum)
					{
						_event.Reset();
					}
				}
			}
			foreach (var info in _surfaces)
			{
                // By this point every SurfaceInfo is in the stack, so none is taken out while its
                // pointer is released.
                info.Reset();
			}
		}

        protected void InvokeImageUpdated()
        {
            var h = ImageUpdated;
            if (h != null)
            {
                h(this, EventArgs.Empty);
            }
        }

        public SurfaceInfo LockPresent()
        {
            SurfaceInfo info = null;
            bool isJump = false;
            lock (_surfaces)
            {
                if (_surfaces.Count == 0)
                {
                    isJump = true;
                    // The reset happens under the lock before waiting. A Set that comes after this
                    // check wakes the caller, and a Set that lands before WaitOne leaves the event
                    // signaled instead of being lost.
                    _event.Reset();
                }
                else
                {
                    info = _surfaces.Pop();
                }
            }

            while (isJump)
            {
                _event.WaitOne();
                isJump = false;
                // The count is checked again because another waiter may already have taken the
                // surface that the signal announced.
                lock (_surfaces)
                {
                    if (_surfaces.Count == 0)
                    {
                        isJump = true;
                        _event.Reset();
                    }
                    else
                    {
                        info = _surfaces.Pop();
                    }
                }
            }
            return info;
        }

        public void UnLockPresent(SurfaceInfo info)
        {
            if (info == null)
            {
                return;
            }
            // The flag changes before the push, so it is already updated when another thread can
            // pop the surface.
            info.IsPresented = false;
            lock (_surfaces)
            {
                _surfaces.Push(info);
                _event.Set();
            }
            // Raised outside the lock, on the calling thread.
            InvokeImageUpdated();
        }

        public SurfaceInfo LockRender()
        {
            SurfaceInfo info = null;
            bool isFind = false;
            lock (_surfaces)
            {
                if (_surfaces.Count == 0)
                {
                    isFind = true;
                }
                else
                {
                    info = _surfaces.Pop();
                }
            }
            if(isFind)
            {
                // Never waits: the renderer gets null whenever every surface is taken out.
                return null;
            }
            return info;
        }

        public void UnLockRender(SurfaceInfo info)
        {
            if (info == null)
            {
                return;
            }
            info.IsPresented = true;
            lock (_surfaces)
            {
                _surfaces.Push(info);
                _event.Set();
            }
        }

        Stack<SurfaceInfo> _surfaces;
        AutoResetEvent _event;
        int _surfacesNum;
    }

    public class SurfaceInfo
    {
        public Int64 Pts
        {
            set;
            get;
        }

        public IntPtr Surface
        {
            set
            {
                _surface = value;
            }
            get
            {
                return _surface;
            }
        }

        public bool IsPresented
        {
            get { return _isPresented; }
            set { _isPresented = value; }
        }

        public void Reset()
        {
            if (_surface != IntPtr.Zero)
            {
                // Gives up one COM reference and zeroes the pointer, so a second Reset releases
                // nothing.
                Marshal.Release(_surface);
            }
            _surface = IntPtr.Zero;
            _isPresented = true;
        }

        private IntPtr _surface = IntPtr.Zero;
        private bool _isPresented = true;
    }
}
