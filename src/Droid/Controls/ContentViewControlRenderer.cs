/*
 * Forwards Android touch input to a shared ContentViewControl, turning down actions into
 * OnTouchDown and up or cancel actions into OnTouchUp. There are two mutually exclusive paths.
 * When OverrideTouch is off, actions are read in OnInterceptTouchEvent as they pass through this
 * view group toward its children. When it is on, they come from the Touch event of a plain native
 * View installed as Control. Both paths return the base interception result unchanged, so this
 * renderer never takes events away from child views.
 */
using Android.Content;
using Android.Views;
using MineTra.Controls;
using System;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MineTra.Controls.ContentViewControl), typeof(MineTra.Droid.Controls.ContentViewControlRenderer))]
namespace MineTra.Droid.Controls
{
  public class ContentViewControlRenderer : ViewRenderer
  {
    private View m_NativeView;
    private ContentViewControl m_ContentViewControl;

    public ContentViewControlRenderer(Context context)
        : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
    {
      base.OnElementChanged(e);

      // The bare native view is created only once; later element changes reuse the existing
      // Control.
      if (m_NativeView == null && Control == null)
      {
        // Instantiate the native control and assign it to the Control property with
        // the SetNativeControl method
        SetNativeControl(new View(Context));
      }

      if (e.NewElement != null && Control != null)
      {
        // Detaching first keeps a single Touch subscription when the element changes, so one
        // native event is not forwarded twice.
        if (m_NativeView != null)
        {
          m_NativeView.Touch -= OnTouch;
        }

        m_NativeView = Control;
        m_ContentViewControl = (ContentViewControl)e.NewElement;

        m_NativeView.Touch += OnTouch;
      }
    }

    public override bool OnInterceptTouchEvent(MotionEvent ev)
    {
      // With OverrideTouch set, actions are handled by OnTouch instead, so handling here too would
      // report each action twice.
      if (m_ContentViewControl.OverrideTouch)
        return base.OnInterceptTouchEvent(ev);

      if (!m_ContentViewControl.IsTouchEnabled)
        return base.OnInterceptTouchEvent(ev);

      HandleMotionEventActions(ev.Action);
      return base.OnInterceptTouchEvent(ev);
    }

    protected void HandleMotionEventActions(MotionEventActions action)
    {
      if (!m_ContentViewControl.IsTouchEnabled)
        return;

      // A cancel is reported as an up with true, for example when a parent scroll takes over the
      // gesture, so the control can tell it apart from a real release.
      if (action == MotionEventActions.ButtonPress
              || action == MotionEventActions.Down)
      {
        m_ContentViewControl.OnTouchDown();
      }
      else if (action == MotionEventActions.ButtonRelease ||
               action == MotionEventActions.Cancel ||
               action == MotionEventActions.Up)
      {
        m_ContentViewControl.OnTouchUp(action == MotionEventActions.Cancel);
      }
    }

    private void OnTouch(object sender, View.TouchEventArgs e)
    {
      if (m_ContentViewControl.OverrideTouch)
      {
        HandleMotionEventActions(e.Event.Action);
      }
    }
  }
}
