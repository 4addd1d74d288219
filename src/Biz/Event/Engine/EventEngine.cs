/*
 * Routes published events to subscribers registered under wildcard patterns of the form
 * "metadata@event". It keeps three static maps that Subscribe fills together: key to normalized
 * patterns, key to subscriber entries, and normalized pattern to subscriber entries. IsBizForm
 * rewrites a pattern that names a business form to the form's master entity, and each entry
 * remembers the form name. Publish matches every stored pattern against "MetadataName@EventName",
 * and DoPublish invokes each hit either directly or through a thread-pool delegate. Unsubscribe
 * uses the key maps to strip a key's entries from the pattern map, then empties the key's own
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using Spring;
using Spring.Collections.Generic;

namespace VALRELIO.Runtime.Biz.Event.Engine
{
    /// <summary>
    /// 事件引擎
    /// </summary>
    public class EventEngine
    {
        #region Define
        /// <summary>
        /// Its signature matches the private Publish(IEventSubscriber, VALRELIOEventArgs) overload,
        /// so DoPublish can bind that method to it and start it with BeginInvoke.
        /// </summary>
        public delegate void AsyncEventHandler(IEventSubscriber es,VALRELIOEventArgs args);
        /// <summary>
        /// 记录日志
        /// </summary>
        static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<EventEngine>();
        /// <summary>
        /// 元数据映射表
        /// </summary>
        private static IDictionary<string, Set<string>> _key2regex;
        /// <summary>
        /// Regex表示的正则表达式与订阅事件对象的映射,用于事件调用的映射
        /// </summary>
        private static IDictionary<string, IList<EventTranlator>> _regex2subscriber;  
        /// <summary>
        /// Key与订阅事件对象的映射,用于解除事件订阅的映射
        /// </summary>
        private static IDictionary<string, IList<EventTranlator>> _key2subscriber;

        #endregion

        /// <summary>
        /// The static constructor takes this lock while it creates the maps; no other member takes
        /// it.
        /// </summary>
        private static readonly object _objectKey;
        #region Method
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static EventEngine()
        {
            // Must be assigned before the lock below, since locking on a null reference throws
            // ArgumentNullException.
            _objectKey = new Object();
            if (_key2regex == null)
            {
                lock (_objectKey)
                {
                    // The three maps are created together, and every other member assumes all of
                    // them exist.
                    _key2regex = new Dictionary<string, Set<string>>();
                    _key2subscriber = new Dictionary<string, IList<EventTranlator>>();
                    _regex2subscriber = new Dictionary<string, IList<EventTranlator>>();
                }
            }
        }

        /// <summary>
        /// 订阅事件到事件引擎
        /// </summary>
        /// <param name="key">解除订阅的Key</param>
        /// <param name="regex">正则表达式</param>
        /// <param name="subscribers">订阅事件的对象</param>
        public static void Subscribe(string key, string regex, IList<IEventSubscriber> subscribers)
        {
            long trackingId = logger.BeginWriteTraceLog(LogLevel.Debug, string.Format("事件引擎--注册事件开始：key=【{0}】;regex=【{1}】",key,regex));
            foreach (var eventSubscriber in subscribers)
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("注册事件订阅者：【{0}】", eventSubscriber.ToString()));
            }
            // An empty key or pattern, or no subscribers, returns here without touching any map.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(regex) || subscribers == null || subscribers.Count == 0)
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--注册事件提前终止,原因：string.IsNullOrEmpty(key) || string.IsNullOrEmpty(regex) || subscribers == null || subscribers.Count == 0"));
                return;
            }

            // Every accepted call updates all three maps; Unsubscribe relies on a known key having
            // both a pattern set and a subscriber list.
            SetKey2Regex(key, regex);

            SetKey2Subscriber(key, regex, subscribers);

            SetRegex2Subscriber(regex, subscribers);

            logger.EndWriteTraceLog(trackingId, LogLevel.Debug, string.Format("事件引擎--注册事件结束：key=【{0}】;regex=【{1}】", key, regex));
        }
        /// <summary>
        /// 设置元数据映射表
        /// </summary>
        /// <param name="key">解除订阅的Key</param>
        /// <param name="regex">正则表达式</param>
        private static void SetKey2Regex(string key, string regex)
        {
            string newRegex;
            // Stores the normalized pattern, so Unsubscribe looks up the same string that
            // SetRegex2Subscriber used as the dispatch key. The set keeps a single copy when one
            // key subscribes the same pattern twice.
            IsBizForm(regex, out newRegex);
            if (_key2regex.ContainsKey(key))
            {
                _key2regex[key].Add(newRegex);
            }
            else
            {
                _key2regex.Add(key, new HashedSet<string>());
                _key2regex[key].Add(newRegex);
            }
        }

        /// <summary>
        /// 设置Key与订阅事件对象的映射,用于解除事件订阅的映射
        /// </summary>
        /// <param name="key"></param>
        /// <param name="regex"></param>
        /// <param name="subscribers"></param>
        private static void SetKey2Subscriber(string key, string regex, IList<IEventSubscriber> subscribers)
        {
            // These entries are separate EventTranlator objects from those put in the pattern map,
            // built the same way from the same subscriber and form name.
            if (_key2subscriber.ContainsKey(key))
            {
                foreach (var subscriber in subscribers)
                {
                    EventTranlator et = new EventTranlator {Subscriber = subscriber};
                    string newRegex;
                    // BizFormName is the raw text before the first '@' of the original pattern,
                    // not the rewritten entity name; "OrderForm@Saved" gives "OrderForm".
                    if (IsBizForm(regex, out newRegex))
                        et.BizFormName = regex.Substring(0, regex.IndexOf('@'));
                    _key2subscriber[key].Add(et);
                }
            }
            else
            {
                // A new key gets an empty list, and the method calls itself once; that second call
                // finds the key and takes the branch above.
                _key2subscriber.Add(key, new List<EventTranlator>());
                SetKey2Subscriber(key,regex,subscribers);

            }
        }
        /// <summary>
        /// 设置Regex表示的正则表达式与订阅事件对象的映射,用于事件调用的映射
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="subscribers"></param>
        private static void SetRegex2Subscriber(string regex, IList<IEventSubscriber> subscribers)
        {
            string newRegex;
            // The normalized pattern is the dispatch key, so a form subscription and a
            // subscription on its master entity's event share one list. Only BizFormName tells
            // them apart in Publish.
            var isbizform = IsBizForm(regex, out newRegex);

            if (_regex2subscriber.ContainsKey(newRegex))
            {
                //已经包含就在现有基础上

                var oldSubs = _regex2subscriber[newRegex];
                foreach (var subscriber in subscribers)
                {
                    var et =new EventTranlator{Subscriber = subscriber};
                    if (isbizform)
                        et.BizFormName = regex.Substring(0, regex.IndexOf('@'));
                    oldSubs.Add(et);
                }

            }
            else
            {
                //不包含就创建
                IList<EventTranlator> newSubs = new List<EventTranlator>();
                _regex2subscriber.Add(newRegex, newSubs);

                foreach (var subscriber in subscribers)
                {
                    var et = new EventTranlator{Subscriber = subscriber};
                    if (isbizform)
                        et.BizFormName = regex.Substring(0, regex.IndexOf('@'));

                    newSubs.Add(et);
                }

            }
        }
        /// <summary>
        /// 订阅事件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="regex"></param>
        /// <param name="subscriber"></param>
        public static void Subscribe(string key, string regex, IEventSubscriber subscriber)
        {
            // A one-element array serves as the IList<IEventSubscriber> for the main overload.
            Subscribe(key, regex, new[]{subscriber});
        }


        /// <summary>
        /// 订阅事件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="regex"></param>
        /// <param name="typeName"></param>
        public static void Subscribe(string key, string regex, string typeName)
        {
            // Each call creates a fresh instance of the named type, so subscribing the same type
            // name twice registers two distinct subscriber objects.
            IEventSubscriber subscriber = GetSubsObj(typeName);
            Subscribe(key, regex, subscriber);
        }
        /// <summary>
        /// 获取订阅者
        /// </summary>
        /// <returns></returns>
        public static IList<IEventSubscriber> GetSubscribes(string key)
        {
            // Returns a new list of the subscriber objects under the key, in the order they were
            // added. An unknown or unsubscribed key gives an empty list.
            IList<IEventSubscriber> result = new List<IEventSubscriber>();

            if (_key2subscriber.ContainsKey(key))
            {
                foreach (var subscriber in _key2subscriber[key])
                {
                    result.Add(subscriber.Subscriber);
                }
            }

            return result;
        }
        /// <summary>
        /// 解除事件订阅
        /// </summary>
        /// <param name="key"></param>
        public static void Unsubscribe(string key)
        {
            // Matches use EventTranlator.Equals; the key's entries are new objects, distinct from
            // the ones in the regex map, so they are matched by subscriber and form name.
            if (_key2regex.ContainsKey(key))
            {
                // Each of the key's normalized patterns names the list in the pattern map that
                // received the key's entries.
                var regexes = _key2regex[key];
                foreach (var regex in regexes)
                {
                    //1.查询出订阅者
                    if (_regex2subscriber.ContainsKey(regex))
                    {
                        //先把要解除的订阅者找出来,再用删除
                        var subscribers = _regex2subscriber[regex];
                        // Matches are gathered first and removed afterwards, because removing from
                        // a List while enumerating it makes the enumerator throw
                        // InvalidOperationException.
                        var toRemove = new List<EventTranlator>();
                        foreach (var regexEntry in subscribers)
                        {
                            // The key's own subscriber list exists here because Subscribe writes
                            // it in the same call as the key's pattern set.
                            foreach (var keyEntry in _key2subscriber[key])
                            {
                                if (keyEntry.Equals(regexEntry))
                                {
                                    toRemove.Add(regexEntry);
                                }
                            }
                        }
                        foreach (var entry in toRemove)
                        {
                            subscribers.Remove(entry);
                        }
                    }

                }
                // The key stays in both key maps with empty collections, so a later Subscribe with
                // the same key adds to them instead of adding the key again.
                _key2regex[key] = new HashedSet<string>();
            }
            if (_key2subscriber.ContainsKey(key))
            {
                _key2subscriber[key] =  new List<EventTranlator>();
            }
        }

        /// <summary>
        /// 事件触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventName"></param>
        /// <param name="methodName"></param>
        /// <param name="metadataName"></param>
        /// <param name="type"></param>
        /// <param name="dict"></param>
        public static void Publish(object sender, string eventName, string methodName, string metadataName,EventType type, IDictionary<string, object> dict)
        {
            long fragmentId = logger.BeginWriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件开始"));
            logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件参数：sender=【{0}】;eventName=【{1}】;methodName=【{2}】;metadataName=【{3}】;EventType=【{4}】", sender, eventName, methodName, metadataName, type));
            // The arguments object is built once, and the same instance goes to every subscriber,
            // including those invoked asynchronously.
            VALRELIOEventArgs args = new VALRELIOEventArgs();
            args.Sender = sender;
            args.EventName = eventName;
            args.MethodName = methodName;
            args.MetadataName = metadataName;
            args.Type = type;
            args.RuntimeArgs = dict;
            var subscribers =GetPublishSubscribes(args);
            var context = DataContextManager.RequestContext;
            // Stays empty when there is no request context; then only entity subscribers, those
            // with no BizFormName, are invoked.
            var bizComponentName = "";
            if (context != null)
            {
                bizComponentName = context.BizComponentName;
            }
            logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件--当前RequestContext里面的业务组件名称：【{0}】", bizComponentName));
            var count = subscribers.Count;
            if (count > 0)
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件--事件订阅者的数量：【{0}】", count));
            }
            else
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件--当前触发的事件没有找到相应该的订阅者。转到事件结束。"));
            }
            int n = 0;
            foreach (var translator in subscribers)
            {
                // Entity subscribers always run, but a form subscriber runs only when its form
                // name equals the current BizComponentName. An entry with BizFormName "OrderForm"
                // fires only inside a request for "OrderForm". The counter n counts only the
                // subscribers actually invoked.
                if (string.IsNullOrEmpty(translator.BizFormName))
                {
                    logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件--序号【{0}】：订阅者名称：【{1}】;类型：实体", ++n,translator.GetType().ToString()));
                    DoPublish(translator.Subscriber, args);
                }
                else
                {
                    if (translator.BizFormName == bizComponentName)
                    {
                        logger.WriteTraceLog(LogLevel.Debug, string.Format("事件引擎--触发事件--序号【{0}】：订阅者名称：【{1}】;类型：业务组件", ++n,translator.GetType().ToString()));
                        DoPublish(translator.Subscriber, args);
                    }
                }
            }
            logger.EndWriteTraceLog(fragmentId, LogLevel.Debug, "事件引擎--触发事件结束");
        }
        /// <summary>
        /// 业务处理事件订阅者
        /// </summary>
        /// <param name="es"></param>
        /// <param name="args"></param>
        private static void DoPublish(IEventSubscriber es, VALRELIOEventArgs args)
        {
            // Holds -1 until a trace fragment is opened in one of the branches below; the finally
            // block ends the trace with whatever id it holds.
            long fragmentId = -1;
            try
            {
                // Asynchronous subscribers start on a thread-pool thread, and EndInvoke is never
                // called, so their exceptions do not reach Publish. A synchronous subscriber that
                // throws passes through the finally block and stops the loop in Publish, so later
                // subscribers are not called.
                if (es.IsAsyn)
                {
                    fragmentId =logger.BeginWriteTraceLog(LogLevel.Debug, string.Format("事件引擎--异步--调用事件开始"));
                    // The method group resolves to the private two-parameter Publish overload, the
                    // only one that matches AsyncEventHandler.
                    AsyncEventHandler handler = Publish;
                    handler.BeginInvoke(es, args, null, null);
                }
                else
                {
                    fragmentId = logger.BeginWriteTraceLog(LogLevel.Debug, string.Format("事件引擎--同步--调用事件开始"));
                    Publish(es, args);
                }
            }
            finally
            {
                logger.EndWriteTraceLog(fragmentId, LogLevel.Debug, string.Format("事件引擎--调用事件--结束"));
            }
            
        }
        /// <summary>
        /// 事件公开触发者
        /// </summary>
        /// <param name="es"></param>
        /// <param name="args"></param>
        private static void Publish(IEventSubscriber es, VALRELIOEventArgs args)
        {
            es.DoEvent(args);
        }

        /// <summary>
        /// 获取需要触发处理的事件订阅者
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static ICollection<EventTranlator> GetPublishSubscribes(VALRELIOEventArgs args)
        {
            // An entry is collected once for each stored pattern that matches, so a subscriber
            // registered under two matching patterns is invoked twice.
            ICollection<EventTranlator> subscribers =new Collection<EventTranlator>();
            foreach(string regex in _regex2subscriber.Keys){
                // Only '*' is translated, to "(.*)"; all other characters keep their regex
                // meaning, so '.' matches any character. Stored "Sales.*@Saved" becomes
                // "^Sales.(.*)@Saved$" and matches "Sales.Order@Saved"; the anchors force the
                // whole string to match.
                String re = "^" + regex.Replace("*", "(.*)") + "$";
                Regex pattern = new Regex(re);
                if (pattern.IsMatch(args.MetadataName + "@" + args.EventName))
                {
                    var matched = _regex2subscriber[regex];
                    foreach (var translator in matched)
                    {
                        subscribers.Add(translator);
                    }
                }
            }
            return subscribers;
        }
        /// <summary>
        /// 获取事件订阅者
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private static IEventSubscriber GetSubsObj(string typeName)
        {
            Type type = null;
            IEventSubscriber subscriberObj=null;
            // Type resolution runs outside the try block, so its own failures are not wrapped by
            // the handler below.
            type = RuntimeResolver.ResolveRuntimeType(typeName, true);

            try
            {
                // A subscriber type needs a public parameterless constructor; otherwise the error
                // is wrapped in a VALRELIOEventException.
                subscriberObj = (IEventSubscriber)Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                // The catch also covers the cast, so a type that does not implement
                // IEventSubscriber is reported with the same error code as a failed construction.
                logger.WriteTraceLog(LogLevel.Error, "未找到指定的事件订阅者类型");
                throw new VALRELIOEventException(ex, EventErrorCode.NOT_FOUND_SUBSCRIBER,
                        RuntimeResolver.CreateQualifiedName(type));
            }
            
            
            return subscriberObj;
        }
        /// <summary>
        /// 判断是否是业务表单事件订阅关系并替换为实体事件表达式
        /// </summary>
        /// <param name="regex">原始事件表达式</param>
        /// <param name="newRegex">新的事件表达式</param>
        /// <returns></returns>
        private static bool IsBizForm(string regex, out string newRegex)
        {
            // A pattern containing '*' is never treated as a form pattern and is stored as given.
            // Any other pattern must contain '@', because it is split at the first '@' into form
            // name and event name.
            if (regex.Contains("*"))
            {
                newRegex = regex;
                return false;
            }
            string bizFormName = regex.Substring(0, regex.IndexOf('@'));
            string eventName = regex.Substring(regex.IndexOf('@') + 1);
            // When the form name is found in metadata, the pattern is rewritten to the master
            // entity's full name; "OrderForm@Saved" with master entity namespace "Sales" and name
            // "Order" becomes "Sales.Order@Saved". Otherwise the pattern stays unchanged and
            // counts as an entity pattern.
            var bizForm = MetadataHelper.GetEngine().TryGetObject<Metadata.Model.BizForm.IBizFormInfo>(bizFormName);
            if (bizForm != null)
            {
                newRegex= bizForm.MasterEntity.Namespace+"." + bizForm.MasterEntity.Name+ "@" + eventName;
                return true;
            }
            newRegex = regex;
            return false;
        }

        #endregion
    }
}
