/*
 * Every five seconds, starting 0.1 s after Start, rebuilds debug cubes that show the collision
 * path map around the player. It samples a 10 × 10 grid around the player's server position at
 * MinNodeSize steps. At each sample it takes either an A* path node or a collision node, places
 * that node's bounds on the static ground surface, and appends base and top points to a
 * VisualizerCube. Blocked collision nodes go to blockedCube, and all other nodes go to
 * passableCube. While no player exists, nothing is rebuilt.
 */
using UnityEngine;
using CoreUtil;
using ShardEngineMath = CoreUtil.ShardEngineMath;
using System.Collections.Generic;
using System.Linq;

public class CollisionMapVisualizer : MonoBehaviour {

	private VisualizerCube passableCube;
	private VisualizerCube blockedCube;

	public GameObject BlockedPrefab;
	public GameObject NodePrefab;
	public float MinNodeSize = 0.5f;
	public bool showPathNodes = false;

	void Start () {
		InvokeRepeating("Rebuild", 0.1f, 5);
	}

	private CollisionPathMap pathMap
	{
		get
		{
			return ClientObjectManager.Instance.CollisionPathMap;
		}
	}

	/// <summary>
	/// pathNodes is emptied at each rebuild and stops a path node hit by several samples from being
	/// appended twice; colNodes is not checked before collision nodes are appended.
	/// </summary>
	private HashSet<AStarNode> pathNodes = new HashSet<AStarNode>();
	private HashSet<CollisionNode> colNodes = new HashSet<CollisionNode>();

	private void Rebuild()
	{
		if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
		{
			pathNodes.Clear();

			if (passableCube != null)
			{
				// The previous passable cube is removed at the end of the frame, while the blocked
				// cube below is removed immediately with DestroyImmediate.
				Destroy(passableCube.gameObject);
			}

			passableCube = Instantiate(NodePrefab).GetComponent<VisualizerCube>();
			passableCube.Points = new Vector3[0];

			if (blockedCube != null)
			{
				DestroyImmediate(blockedCube.gameObject);
			}

			blockedCube = Instantiate(BlockedPrefab).GetComponent<VisualizerCube>();
			blockedCube.Points = new Vector3[0];

			// MinNodeSize must be positive or the loops never end; at 0.5 each axis takes 20
			// steps, giving 400 samples.
			for (float x = -5; x < 5; x += MinNodeSize)
			{
				for (float y = -5; y < 5; y += MinNodeSize)
				{
					ShardEngineMath.Vec2 playerLoc = UnityUtil.ConvertToServerPos2(GameObjectSingleton<ApplicationController>.Instance.Player.transform.position);

					if (showPathNodes)
					{
						var pathNode = pathMap.GetPathNodeAtLoc(playerLoc + new ShardEngineMath.Vec2(x, y), new MobileCollisionEntry[0]);
						if (pathNode != null && !pathNodes.Contains(pathNode))
						{
							pathNodes.Add(pathNode);

							var worldPts =
								pathNode.WorldBounds.Points.Select(
									item =>
									{
										var clientPt = UnityUtil.ConvertToClientPos(item, false);
										return new Vector3(clientPt.x, UnityUtil.GetStaticSurfaceY(clientPt), clientPt.z);
									}).ToArray();

							// Path-node prisms use a fixed height of 5 above the surface.
							var topPts = worldPts.Select(item => new Vector3(item.x, item.y + 5, item.z)).ToArray();

							// Each node adds its top points followed by its base points; the
							// Points array is rebuilt by concatenation for every node.
							passableCube.Points =
								passableCube.Points.Concat(
									topPts.Concat(worldPts).ToArray()).ToArray();
						}
					}
					else
					{
						var colNode = pathMap.GetNodeAt(playerLoc + new ShardEngineMath.Vec2(x, y));
						if (colNode != null)
						{
							colNodes.Add(colNode);

							VisualizerCube cubeToUse = passableCube;
							if (colNode.Blocked)
							{
								cubeToUse = blockedCube;
							}

							var worldPts =
								colNode.WorldBounds.Points.Select(
									item =>
									{
										var clientPt = UnityUtil.ConvertToClientPos(item, false);
										return new Vector3(clientPt.x, UnityUtil.GetStaticSurfaceY(clientPt), clientPt.z);
									}).ToArray();

							var topPts =
								worldPts.Select(item => new Vector3(item.x, item.y + Mathf.Clamp(colNode.Height, 0.1f, 5), item.z))
									.ToArray();

							cubeToUse.Points =
								cubeToUse.Points.Concat(
									topPts.Concat(worldPts).ToArray()).ToArray();
						}
					}
				}
			}
		}
	}
}
