/*
 * Draws debug lines queued in Util.lines as GL segments after the camera renders, each in its own
 * color until its time runs out. Each line counts down its time when Expired is asked, once per
 * rendered frame, so it is drawn on the frame it expires and removed after. Start assigns a fresh
 * list, discarding lines queued before it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Line
{
    public Vector3 start;
    public Vector3 end;
    public Color color;
    public float time;

    public Line(Vector3 _start, Vector3 _end, Color _color, float _time)
    {
        start = _start;
        end = _end;
        color = _color;
        time = _time;
    }

    /// <summary>
    /// Every call subtracts a frame's time, so asking more than once a frame shortens the line's
    /// life.
    /// </summary>
    public bool Expired()
    {
        time -= Time.deltaTime;
        return time <= 0f;
    }
}

public class SimpleLineRenderer : LittleMissBehaviour
{
    Material lineMaterial;

    void Start()
    {
        Util.lines = new List<Line>();
    }

    void CreateLineMaterial()
    {
        if( !lineMaterial ) {
            // Built lazily from inline shader source with alpha blending, no depth writes or
            // culling, and vertex colors passed through.
            lineMaterial = new Material( "Shader \"Lines/Colored Blended\" {" +
                "SubShader { Pass { " +
                "    Blend SrcAlpha OneMinusSrcAlpha " +
                "    ZWrite Off Cull Off Fog { Mode Off } " +
                "    BindChannels {" +
                "      Bind \"vertex\", vertex Bind \"color\", color }" +
                "} } }" );
            // Kept out of the hierarchy and never saved with the scene.
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    // Will be called after all regular rendering is done
    void OnPostRender() {
        // OnPostRender only runs on a GameObject that has a Camera.
        CreateLineMaterial();
        // Apply the line material
        lineMaterial.SetPass(0);

        GL.Begin(GL.LINES);
        {
            for (int i = 0; i < Util.lines.Count; i++)
            {
                Line line = Util.lines[i];
                GL.Color(line.color);	
                GL.Vertex3(line.start.x, line.start.y, line.start.z);
                GL.Vertex3(line.end.x, line.end.y, line.end.z);
            }
        }
        GL.End();

        // Cleanup lines
        for (int i = Util.lines.Count-1; i >= 0; i--)
        {
            // The loop walks backward so RemoveAt doesn't shift entries still to be visited.
            Line line = Util.lines[i];
            if (line.Expired())
            {
                Util.lines.RemoveAt(i);
            }
        }
    }   
}
