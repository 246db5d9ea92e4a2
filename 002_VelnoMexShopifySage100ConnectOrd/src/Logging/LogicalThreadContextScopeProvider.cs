/*
 * Bridges Microsoft.Extensions.Logging scopes to log4net by copying each scope's key/value pairs
 * into LogicalThreadContext.Properties, where appenders read them, and restoring the earlier
 * values when the scope ends. Push flattens the state into pairs, saves what each key held, writes
 * the new values and makes a new Scope current. Disposing that Scope puts the saved values back
 * and reinstates its parent. The Scope chain lives in an AsyncLocal, so each async flow sees its
 * own nesting, and ForEachScope walks it outermost first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    // This scope provider implements IExternalScopeProvider. We use this to store scopes with logical context
    // which allows us to access these properties stored in the scope from log4net.
    // https://github.com/dotnet/runtime/issues/94435
    // https://github.com/apache/logging-log4net/pull/97
    internal class LogicalThreadContextScopeProvider : IExternalScopeProvider
    {
        /// <summary>
        /// Cache of public instance properties per state type, shared by all providers so
        /// reflection runs once per type; ConcurrentDictionary keeps GetOrAdd usable from parallel
        /// Push calls.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> PropertyMap = new();

        /// <summary>
        /// Innermost open scope for the current async flow; a value set inside an awaited async
        /// method doesn't flow back to its caller.
        /// </summary>
        private readonly AsyncLocal<Scope> _currentScope = new();

        public void ForEachScope<TState>(Action<object, TState> callback, TState state)
        {
            Report(_currentScope.Value, callback, state);
        }

        public IDisposable Push(object state)
        {
            var properties = GetScopeProperties(state);

            // Keep track of any overriden values
            var currentValues = new Dictionary<string, object>();
            Scope? parent = _currentScope.Value;
            var newScope = new Scope(this, state, parent, currentValues);
            foreach ((string key, object value) in properties)
            {
                // Saves the key's present value, null when it has none, before the first overwrite
                // of that key, so Dispose can restore or remove it.
                if (!currentValues.ContainsKey(key))
                {
                    currentValues[key] = LogicalThreadContext.Properties[key];
                }
                LogicalThreadContext.Properties[key] = value;
            }

            // Made current only after the properties are written, and the returned Scope must be
            // disposed to undo both.
            _currentScope.Value = newScope;

            return newScope;
        }

        private static IEnumerable<KeyValuePair<string, object>> GetScopeProperties(object state)
        {
            // Key/value states such as a Dictionary<string, object> are used as they are; any
            // other object is read through its public properties, so new { OrderId = 42 } yields
            // the pair OrderId = 42.
            if (state is IEnumerable<KeyValuePair<string, object>> enumerable)
            {
                return enumerable;
            }

            PropertyInfo[] properties = PropertyMap.GetOrAdd(state.GetType(), type => type.GetProperties(BindingFlags.Instance | BindingFlags.Public));
            var propertyMap = new Dictionary<string, object>();
            foreach (PropertyInfo prop in properties)
            {
                propertyMap[prop.Name] = prop.GetValue(state);
            }

            return propertyMap;
        }

        // Apply action with state for the current scope and each parent
        private static void Report<TState>(Scope? scope, Action<object, TState> callback, TState state)
        {
            if (scope == null)
            {
                return;
            }

            // Recursing into the parent before the callback reports scopes outermost first; the
            // recursion depth equals the nesting depth.
            Report(scope.Parent, callback, state);
            callback(scope.State, state);
        }

        private class Scope : IDisposable
        {
            private readonly LogicalThreadContextScopeProvider _provider;
            private readonly IReadOnlyDictionary<string, object> _currentValues;

            private bool _isDisposed;

            public Scope(LogicalThreadContextScopeProvider provider, object state, Scope? parent, Dictionary<string, object> currentValues)
            {
                _provider = provider;
                _currentValues = currentValues;
                State = state;
                Parent = parent;
            }

            public Scope? Parent { get; }
            public object State { get; }

            public void Dispose()
            {
                // A second Dispose does nothing, so saved values are restored only once.
                if (_isDisposed)
                {
                    return;
                }

                // Reset any overriden values
                foreach ((string key, object? value) in _currentValues)
                {
                    if (value != null)
                    {
                        LogicalThreadContext.Properties[key] = value;
                    }
                    else
                    {
                        LogicalThreadContext.Properties.Remove(key);
                    }
                }

                _provider._currentScope.Value = Parent;
                _isDisposed = true;
            }
        }
    }
}
