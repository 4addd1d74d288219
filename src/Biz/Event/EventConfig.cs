/*
 * Turns an event configuration section into subscriptions on EventEngine. For each event group it
 * first removes the subscriptions under the group key. Then, for each event, it resolves every
 * subscriber type name, creates an instance, copies the async flag and registers the list under
 * the group key and the event's regex. Resolved types are cached by name in the singleton's
 * dictionary across repeated InitEvent calls. Subscribers whose type cannot be found or created
 * are logged and skipped, and the load goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Biz.Event.Engine;

namespace VALRELIO.Runtime.Biz.Event
{
    public class EventConfig
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<EventConfig>();

        /// <summary>
        /// Created on first read of INSTANCE; being public, it can also be assigned from outside.
        /// </summary>
        public static EventConfig _instacnce = null;

        /// <summary>
        /// 订阅者类型名称与实际类型的映射
        /// </summary>
        private IDictionary<string, Type> _typeCollection;

        private EventConfig()
        {
            _typeCollection = new Dictionary<string, Type>();
        }



        public static EventConfig INSTANCE
        {
            get
            {
                if (_instacnce == null)
                {
                    _instacnce = new EventConfig();
                }
                return EventConfig._instacnce;
            }
        }


        /// <summary>
        /// A null section only logs a warning and returns, so startup goes on with no subscribers.
        /// UnsubscribeGroups runs before Load, so each group's earlier subscriptions are removed before registration.
        /// </summary>
        public void InitEvent(EventConfigSection ec)
        {
            if (ec == null)
            {
                logger.WriteSystemLog(LogLevel.Warn, "Event 配置 为null。事件没有进行初始化操作。");
                return;
            }
            logger.WriteSystemLog(LogLevel.Info, "开始初始化Event配置");
            UnsubscribeGroups(ec);
            Load(ec);

            logger.WriteSystemLog(LogLevel.Info, "Event配置初始化完成");

          
        }

        /// <summary>
        /// Subscriptions are registered group by group, event by event; an event whose subscribers
        /// all fail to resolve or instantiate is not subscribed.
        /// </summary>
        private void Load(EventConfigSection ec)
        {

            foreach (EventGroup eg in ec.EventGroups)
            {

                VALRELIOEvent[] events = eg.Events;

                string eventKey = eg.Key; //事件大类

                foreach (VALRELIOEvent e in events)
                {

                 
                    //实际发布某个事件记录时对应的事件类型，正则表达式
                    string eventRegex = e.Regex;

                    //对该事件关注的订阅者
                    Subscribe[] subscribers = e.Subscribers;

                    //该事件对应的所有订阅者,不止一个订阅者可以订阅到同一个事件中
                    IList<IEventSubscriber> eventSubscribers = new List<IEventSubscriber>();

                    foreach (Subscribe s in subscribers)
                    {
                        IEventSubscriber es = null;

                        //订阅者类型，有可能是一个接口
                        Type subscriberType = null;

                        //判断当前订阅者类型是否已经被获取过
                        String subscriberTypeName = s.SubscriberName;
                        // Only names that resolve are cached, so a name that failed is looked up
                        // again, and logged again, at every event that lists it.
                        if (!_typeCollection.Keys.Contains(subscriberTypeName))
                        {
                            try
                            {
                                // Only TypeLoadException is caught here; any other exception from
                                // the resolver escapes Load and ends initialization.
                                subscriberType = RuntimeResolver.ResolveRuntimeType(subscriberTypeName, true);
                            }
                            catch (TypeLoadException)
                            {
                                logger.WriteTraceLog(LogLevel.Error,
                                    string.Format("未找到指定的事件订阅者类型: [{0}]", subscriberTypeName));
                                //无法找到指定类型，继续之后操作
                                continue;
                            }
                            _typeCollection.Add(subscriberTypeName, subscriberType);
                        }
                        else
                        {
                            subscriberType = _typeCollection[subscriberTypeName];
                        }

                        try
                        {
                            // A fresh instance is made for each event entry even when the type is
                            // cached, so two events naming one subscriber get separate objects. A
                            // type that does not implement IEventSubscriber fails the cast and is
                            // logged like a creation failure.
                            es = (IEventSubscriber)Activator.CreateInstance(subscriberType);
                            es.IsAsyn = s.IsAsyn;
                        }
                        catch (Exception ex)
                        {
                            logger.WriteExceptionLog(ex, 
                                string.Format("创建给定事件订阅者类型的实例失败: [{0}]", RuntimeResolver.CreateQualifiedName(subscriberType)));
                            continue;
                        }
                        eventSubscribers.Add(es);

                    } // end of for each subscriber

                    //订阅
                    if (eventSubscribers.Count > 0)
                    {
                        // Example: an event listing two subscribers, one of whose types fails to
                        // load, is subscribed under the group key with only the other one.
                        EventEngine.Subscribe(eventKey, eventRegex, eventSubscribers);
                    }

                } //end of foreach Event e in events

            } //end of foreach eventgroup eg  

        }



        /// <summary>
        /// Clears every group listed in the section, including groups whose events end up with no
        /// subscribers. A reload that empties a group's subscribers therefore leaves that group
        /// with none.
        /// </summary>
        private void UnsubscribeGroups(EventConfigSection eventConfig)
        {
            foreach (EventGroup eg in eventConfig.EventGroups)
            {
                EventEngine.Unsubscribe(eg.Key);
            }
        }
    }
}
