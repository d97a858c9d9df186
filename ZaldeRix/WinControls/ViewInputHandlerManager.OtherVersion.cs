/*
 * Keeps a list of input handlers attached to one control. Each handler is created from its type
 * and subscribed to the stored view. Handlers can be looked up, removed or unsubscribed by runtime
 * type, and re-subscribing reuses the same instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZaldeRix.WinControls
{
    public abstract class ViewInputHandlerManager<TControl,THandler>
      where TControl : Control
      where THandler : IViewInputHandler<TControl>
    {
        private List<THandler> m_Handlers = new List<THandler>();
        private TControl m_View;

        protected ViewInputHandlerManager(TControl view)
        {
            m_View = view;
        }        

        /// <summary>
        /// Handlers are stored in call order and several of one type are allowed; Get then returns
        /// the first one added.
        /// </summary>
        public HandlerType Add<HandlerType>()
          where HandlerType : class, THandler, new()
        {
            HandlerType handler = new HandlerType();
            handler.Subscribe(m_View);
            m_Handlers.Add(handler);
            return handler;
        }
        public HandlerType Get<HandlerType>() 
          where HandlerType : class, THandler, new()
        {
            // Find gives the default value when nothing matches, so this returns null in that
            // case.
            return m_Handlers.Find(h => h is HandlerType) as HandlerType;
        }
        /// <summary>
        /// Returns the live list, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<THandler> GetAll()
            { return m_Handlers; }
        public IEnumerable<HandlerType> GetAll<HandlerType>()
            where HandlerType : class, THandler, new()
        {
            // Filtering is deferred: the list is read only while the result is enumerated, and
            // changing it during that enumeration throws InvalidOperationException.
            foreach (THandler handler in Filter(m_Handlers, h => h is HandlerType))
                yield return handler as HandlerType;
        }

        public void RemoveAll()
        {
            foreach (var handler in m_Handlers)
                handler.Unsubscribe();
            m_Handlers.Clear();
        }
        public void RemoveAll<HandlerType>()
          where HandlerType : class, THandler, new()
        {
            Predicate<THandler> condition = h => h is HandlerType;
            // FindAll builds a separate list, so removing from m_Handlers inside this loop does
            // not disturb the enumeration.
            foreach (var handler in m_Handlers.FindAll(condition))
            {
                handler.Unsubscribe();
                m_Handlers.Remove(handler);
            }
        }
        /// <summary>
        /// Handlers stay in the list, so SubscribeAll can attach the same instances to the view
        /// again.
        /// </summary>
        public void UnsubscribeAll()
        {
            foreach (var handler in m_Handlers)
                handler.Unsubscribe();
        }
        public void SubscribeAll()
        {
            foreach (var handler in m_Handlers)
                handler.Subscribe(m_View);
        }

        private IEnumerable<T> Filter<T>(IEnumerable<T> collection, Predicate<T> condition)
        {
            foreach (T obj in collection)
                if (condition(obj))
                    yield return obj;
        }
    }
}
