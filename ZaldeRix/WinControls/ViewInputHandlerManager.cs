/*
 * A list of input handlers is kept attached to one control: handlers are created by type, looked
 * up by type and detached. Add builds a handler with its parameterless constructor, subscribes it
 * to the control and stores it. Lookups use runtime type tests, so a query also matches
 * subclasses. UnsubscribeAll detaches handlers but keeps them listed so SubscribeAll can reattach
 * them to the same control, while RemoveAll detaches and drops them.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZaldeRix.WinControls {
  public abstract class ViewInputHandlerManager<TControl, THandler>
    where THandler : IViewInputHandler<TControl> where TControl : Control {

    private TControl m_View;
    private System.Collections.Generic.List<THandler> m_Handlers =
      new System.Collections.Generic.List<THandler>();

    protected ViewInputHandlerManager(TControl view) {
      m_View = view;
    }

    /// <summary>
    /// Duplicates are allowed; each call adds a new instance after those already stored.
    /// </summary>
    public HandlerType Add<HandlerType>() where HandlerType : class, THandler, new() {
      var handler = new HandlerType();
      handler.Subscribe(m_View);
      m_Handlers.Add(handler);
      return handler;
    }

    public HandlerType Get<HandlerType>() where HandlerType : class, THandler, new() {
      // Returns the first match in insertion order, or null when none matches.
      return m_Handlers.Find(h => h is HandlerType) as HandlerType;
    }

    public IEnumerable<THandler> GetAll() {
      // Returns the stored list itself, so adding or removing handlers while enumerating it
      // throws.
      return m_Handlers;
    }

    public IEnumerable<HandlerType> GetAll<HandlerType>()
      where HandlerType : class, THandler, new() {
      // Filtering is lazy and runs only when the result is enumerated.
      foreach (THandler h in Filter(m_Handlers, h => h is HandlerType)) {
        yield return h as HandlerType;
      }
    }

    public void RemoveAll() {
      foreach (var h in m_Handlers) {
        h.Unsubscribe();
      }
      m_Handlers.Clear();
    }

    public void RemoveAll<HandlerType>() where HandlerType : class, THandler, new() {
      Predicate<THandler> condition = h => h is HandlerType;
      // FindAll returns a separate list, which is what allows removing from m_Handlers inside this
      // loop.
      foreach (THandler h in m_Handlers.FindAll(condition)) {
        h.Unsubscribe();
        m_Handlers.Remove(h);
      }
    }

    public void UnsubscribeAll() {
      foreach (var h in m_Handlers) {
        h.Unsubscribe();
      }
    }

    public void SubscribeAll() {
      foreach (var h in m_Handlers) {
        h.Subscribe(m_View);
      }
    }

    private IEnumerable<T> Filter<T>(IEnumerable<T> collection, Predicate<T> condition) {
      foreach (var item in collection) {
        if (condition(item)) {
          yield return item;
        }
      }
    }
  }
}
