/*
 * Draws a path of tile indices as red immediate-mode GL lines, one unit above the positions from
 * World.Pos, using a lazily created Standard-shader material.
 */
using UnityEngine;

namespace ProjectAutomata
{

	public static class RuntimeDebug   
	{
		private static Material _standardMat;
		private static Material standardMat
		{
			get
			{
				if (_standardMat == null)
				{
					_standardMat		= new Material(Shader.Find("Standard"));
				}
				return _standardMat;
			}
		}

		public static void DebugRenderPath(int[] path)
		{
			standardMat.color= Color.red;
			standardMat.SetPass(0);
			GL.LoadProjectionMatrix(Camera.main.projectionMatrix);
			GL.Begin(GL.LINES);
			// Each consecutive pair of indices becomes one segment, so n indices draw n - 1 lines
			// and fewer than two draw nothing.
			for (int i = 0; i < path.Length - 1; i++)
			{
				GL.Vertex(World.Pos(path[i]) + Vector3.up * 1);
				GL.Vertex(World.Pos(path[i + 1]) + Vector3.up * 1);
			}
			GL.End();
		}
	}
}
