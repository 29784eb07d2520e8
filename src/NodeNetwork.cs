/*
 * Spawns nodeCount copies of nodePrefab at random points within areaSize of the world origin,
 * parented to this object. Every frame it then rebuilds faint lines between each pair of nodes
 * closer than linkDistance and nudges every node slightly. Lines are recreated from scratch each
 * frame rather than updated, so the list holds only the current frame's lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class NodeNetwork : MonoBehaviour
{
    public int nodeCount = 30;
    public float areaSize = 10f;
    public float linkDistance = 3f;
    public GameObject nodePrefab;
    public Material lineMaterial;

    List<Transform> nodes = new List<Transform>();
    List<LineRenderer> lines = new List<LineRenderer>();

    void Start()
    {
        for (int i = 0; i < nodeCount; i++)
        {
            Vector3 pos = Random.insideUnitSphere * areaSize;
            GameObject node = Instantiate(nodePrefab, pos, Quaternion.identity, transform);
            nodes.Add(node.transform);
        }
    }

    void Update()
    {
        // Remove old lines
        foreach (var line in lines) Destroy(line.gameObject);
        // Destroy is deferred to the end of the frame. Clearing the list means only the newly
        // built set is destroyed next frame.
        lines.Clear();

        // Connect nodes within distance
        for (int i = 0; i < nodes.Count; i++)
        {
            // Starting at i + 1 tests each pair once, so 30 nodes give 30 x 29 / 2 = 435 checks
            // per frame.
            for (int j = i + 1; j < nodes.Count; j++)
            {
                if (Vector3.Distance(nodes[i].position, nodes[j].position) < linkDistance)
                {
                    GameObject lineGO = new GameObject("Line");
                    var lr = lineGO.AddComponent<LineRenderer>();
                    lr.material = lineMaterial;
                    lr.startWidth = 0.02f;
                    lr.endWidth = 0.02f;
                    lr.positionCount = 2;
                    lr.SetPositions(new Vector3[] { nodes[i].position, nodes[j].position });
                    lr.startColor = new Color(1, 1, 1, 0.2f);
                    lr.endColor = new Color(1, 1, 1, 0.1f);
                    lines.Add(lr);
                }
            }
        }

        // Slightly move nodes (very subtle drift)
        foreach (var node in nodes)
        {
            // Drift is at most 0.001 units per axis per frame and never along z. The lines above
            // still use the pre-drift positions.
            node.position += new Vector3(
                Mathf.Sin(Time.time * 0.5f + node.position.x) * 0.001f,
                Mathf.Cos(Time.time * 0.3f + node.position.y) * 0.001f,
                0
            );
        }
    }
}
