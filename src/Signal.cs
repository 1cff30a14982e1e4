/*
 * Sends a Unity SendMessage call to a method, named by string, on a chosen GameObject, optionally
 * with one argument whose runtime type must match a recorded type name. SignalAttribute carries an
 * optional name and is placed on receiving methods, as Tripwire does.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Signal
{
    public GameObject target;
    public string method;
    /// <summary>
    /// A null argType means the signal takes no argument, and Invoke(object) then falls back to the
    /// parameterless Invoke.
    /// </summary>
    public string argType = null;

    public Signal() {}
    public Signal(Type argType)
    {
        // Stores the full type name, for example "System.Single" for typeof(float).
        this.argType = argType.FullName;
    }

    /// <summary>
    /// Just calls SendMessage on the target if it and the method are set
    /// </summary>
    public void Invoke()
    {
        // Nothing is sent when the target or method is missing. RequireReceiver makes Unity log an
        // error if no component on the target has the method.
        if (target != null && !string.IsNullOrEmpty(method))
            target.SendMessage(method, SendMessageOptions.RequireReceiver);
    }

    public void Invoke(object value)
    {
        if (argType != null)
        {
        if (target != null && !string.IsNullOrEmpty(method))
        {
                // The match is on the exact full type name, so a value of a derived type is
                // rejected with the error below.
                if (argType.Equals(value.GetType().FullName))
                {
            target.SendMessage(method, value, SendMessageOptions.RequireReceiver);
        }
            else
                    Debug.LogError("Incorrect parameter type, expected [" + argType + "], got [" + value.GetType().FullName + "].");
            }
            }
            else
            Invoke();

    }
}

public class SignalAttribute : System.Attribute
{

    public string name;

    public SignalAttribute() {}

    public SignalAttribute(string name)
    {
        this.name = name;
    }
}
