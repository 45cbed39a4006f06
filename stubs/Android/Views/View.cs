// Stand-in for Mono.Android's Android.Views.View and ViewGroup (Android platform): plain views that keep their bounds;
// Draw runs OnDraw unless the view will not draw (a view group's default), no pixels. A touch given to
// DispatchTouchEvent goes, as on Android, through a group's OnInterceptTouchEvent, then to its children from the top,
// then to the view's Touch handlers and OnTouchEvent.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private int m_Left, m_Top, m_Right, m_Bottom;

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public Context Context { get; }

        public Drawable Background { get; set; }

        public bool WillNotDraw { get; private set; }

        public int Width => m_Right - m_Left;

        public int Height => m_Bottom - m_Top;

        public float PivotX => Width / 2f;

        public float PivotY => Height / 2f;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetWillNotDraw(bool willNotDraw)
        {
            WillNotDraw = willNotDraw;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Only the bounds are stored in this stub, unlike Android, where Layout also calls
        /// OnLayout and OnSizeChanged when the size changes.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            m_Left = l;
            m_Top = t;
            m_Right = r;
            m_Bottom = b;
        }

        public void RequestLayout()
        {
        }

        /// <summary>
        /// Invalidate and RequestLayout do nothing in this stub, unlike Android, where they
        /// schedule a redraw or a layout pass.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Android draws the background, then OnDraw, then a group's children; this stub runs only
        /// OnDraw, so neither the background nor any child is drawn.
        /// </summary>
        public void Draw(Canvas canvas)
        {
            if (!WillNotDraw)
                OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                    return true;
            }

            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> m_Children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
            SetWillNotDraw(true);
        }

        public void AddView(View child, int index)
        {
            if (index < 0)
                m_Children.Add(child);
            else
                m_Children.Insert(index, child);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        // No hit test: every child, topmost first, is offered the touch until one takes it.
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (!OnInterceptTouchEvent(e))
            {
                for (int i = m_Children.Count - 1; i >= 0; i--)
                {
                    if (m_Children[i].DispatchTouchEvent(e))
                        return true;
                }
            }

            return base.DispatchTouchEvent(e);
        }
    }
}
