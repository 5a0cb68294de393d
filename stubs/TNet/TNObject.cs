// Stand-in for the TNet networking plug-in (customised fork): network objects, RFC dispatch and broadcasts.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using TNet;
using UnityEngine;

/// <summary>A network object; the scene sets its id. RFCs are keyed by object id and RFC id.</summary>
public class TNObject : MonoBehaviour
{
    public uint id;

    /// <summary>Offline the local player is every player, so only Others reaches no one.</summary>
    public void Send(byte rfcId, Target target, params object[] args)
    {
        if (TNManager.isConnected) TNManager.client.SendRfc(id, rfcId, target, -1, args);
        else if (target != Target.Others) Execute(rfcId, args);
    }

    /// <summary>A message to no player (null) goes to nobody.</summary>
    public void Send(byte rfcId, TNet.Player target, params object[] args)
    {
        if (target == null) return;
        if (TNManager.isConnected) TNManager.client.SendRfc(id, rfcId, Target.Player, target.id, args);
        else if (target == TNManager.player) Execute(rfcId, args);
    }

    /// <summary>Calls the [RFC(rfcId)] methods of this object's components.</summary>
    public void Execute(byte rfcId, params object[] args)
    {
        foreach (Component c in GetComponents(typeof(MonoBehaviour)))
            foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (RFC a in m.GetCustomAttributes(typeof(RFC), true))
                    if (a.id == rfcId) UnityTools.Call(m, c, args);
    }

    internal static TNObject Find(uint id)
    {
        foreach (TNObject t in FindObjectsOfType(typeof(TNObject))) if (t.id == id) return t;
        return null;
    }
}

namespace TNet
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RFC : Attribute
    {
        public int id;
        public RFC(int rid) { id = rid; }
    }

    public static class UnityTools
    {
        /// <summary>Calls the named method, private ones included, on every active MonoBehaviour that has it.</summary>
        public static void Broadcast(string methodName, params object[] args)
        {
            foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                MethodInfo m = mb.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.GetParameters().Length == args.Length) Call(m, mb, args);
            }
        }

        /// <summary>As the engine calls game callbacks: an exception is printed, or rethrown when Engine.ThrowExceptions.</summary>
        internal static void Call(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                if (Engine.ThrowExceptions) ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                Console.Out.WriteLine("exception: " + e.InnerException);
            }
        }
    }
}
