/*
 * Keeps a light level for every row, column and height of the dungeon. BakeLight adds each light
 * source's contribution into the grid and can forward floor-level values to a mapper. GetLighting
 * and GetLightings read the grid back clamped to 0..1, and Clear zeroes it. An environment light
 * of 1 or more skips baking and reads as full brightness, and a value set by SetTmpLight overrides
 * every read until Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class LightMap
{
    [SerializeField]
    private float envLight;
    public bool IsBrightEnv => envLight >= 1;

    /// <summary>
    /// When set, GetLighting returns this value for every cell, including cells outside the grid.
    /// </summary>
    private float? tmpLight;

    private int rows;
    private int columns;
    private int height;

    private float[,,] lightMap;

    public LightMap(int rows, int columns, int height, float env_light)
    {
        this.rows = rows;
        this.columns = columns;
        this.height = height;
        envLight = env_light;
        lightMap = new float[rows, columns, height];
    }

    public void Clear()
    {
        System.Array.Clear(lightMap, 0, lightMap.Length);
        tmpLight = null;
    }

    public void SetEnvLight(float light)
    {
        envLight = light;
    }

    public float GetEnvLight()
    {
        return envLight;
    }

    public void SetTmpLight(float light)
    {
        tmpLight = light;
    }

    // ライト値を射線状に散布する
    public void BakeLight(Vector3 posQ, float lightRadius, float offsetHeight, IKnownMapper mapper = null)
    {
        // posQ holds the row in x, the column in y and the height in z.
        if (lightRadius <= 0)
            return;
        if (IsBrightEnv)
            return;

        // The range grows with envLight: radius 2 at envLight 0.25 gives range 3 and squared range
        // 9.
        float lightRange = lightRadius * (1 + 2 * envLight);
        float lightRangeSqr = lightRange * lightRange;
        float light_r = posQ.x;
        float light_c = posQ.y;

        int r_min = Mathf.FloorToInt(light_r - lightRange - 0.5f);
        int r_max = Mathf.CeilToInt(light_r + lightRange + 0.5f);
        int c_min = Mathf.FloorToInt(light_c - lightRange - 0.5f);
        int c_max = Mathf.CeilToInt(light_c + lightRange + 0.5f);
        for (int r = r_min; r <= r_max; r++)
        {
            if (r < 0 || r >= rows)
                continue;

            for (int c = c_min; c <= c_max; c++)
            {
                if (c < 0 || c >= columns)
                    continue;

                // For a light at row 5, column 5 and cell (6, 7), dist is the squared distance 5.
                // So light is 1 - 5/9 ≈ 0.44, and heightRange is (3 + 2) / 2 = 2.5.
                float dist = Mathf.Pow(light_r - r, 2) + Mathf.Pow(light_c - c, 2);
                if (dist > lightRangeSqr)
                    continue;

                // 平面上の距離
                float light = (1 - dist / lightRangeSqr);

                // 平面上の距離に応じた高さの範囲
                float heightRange = (lightRange + Mathf.Sqrt(lightRangeSqr - dist)) / 2;

                // ライトの高さ
                float light_h = posQ.z;

                // 床の有無を線を伸ばしてチェック
                for (int h = 0; h < height; h++)
                {
                    // 床からどのくらい離れているか
                    float h_dist = h - light_h;
                    // Only heights above the light are reduced by offsetHeight, floored at 0. The
                    // difference is then divided by 4, so four height steps weigh like one cell of
                    // horizontal distance.
                    if (h_dist > 0)
                    {
                        h_dist = Mathf.Max(h_dist - offsetHeight, 0);
                    }
                    h_dist /= 4;

                    // Keeps points inside the sphere of radius lightRange. Then |h_dist| is at
                    // most sqrt(lightRangeSqr - dist), which never exceeds heightRange, so
                    // light_h_v stays within 0..1. In the example, h_dist 1 gives 0.6 and a result
                    // of about 0.27.
                    if (h_dist * h_dist > lightRangeSqr - dist)
                        continue;

                    // 高さの違いによる明るさへの影響を見る
                    float light_h_v = 1 - Mathf.Abs(h_dist / heightRange);
                    float result = light * light_h_v;

                    // Contributions add to what the grid already holds, so repeated bakes without
                    // Clear accumulate.
                    lightMap[r, c, h] += result;

                    // マップに既知で送る
                    if (mapper != null)
                    {
                        // Only the height that DungeonEngine.ctrl.GetHeight reports for the cell
                        // is forwarded, so the mapper gets at most one value per cell per light.
                        if (DungeonEngine.ctrl.GetHeight(r, c) == h)
                            mapper.BakeKnown(r, c, result);
                    }
                }
            }
        }
    }

    public void GetLightings(int r, int c, int range_height, ref List<float> lit)
    {
        lit.Clear();

        int max = Mathf.Min(range_height, height);
        for (int h = 0; h < max; h++)
        {
            lit.Add(GetLighting(r, c, h));
        }
    }

    // 指定したマスの指定した高さの光量を取得
    public float GetLighting(int r, int c, int h)
    {
        if (tmpLight != null)
            return tmpLight.Value;

        if (IsBrightEnv)
            return 1;

        if (IsValid(r, c, h))
        {
            // Several sources can sum past 1, so reads are clamped; coordinates outside the grid
            // read as 0.
            return Mathf.Clamp(lightMap[r, c, h], 0, 1);
        }
        return 0;
    }

    private bool IsValid(int r, int c, int? h=null)
    {
        if (r < 0 || r >= rows)
            return false;
        if (c < 0 || c >= columns)
            return false;
        if (h != null)
        {
            if (h < 0 || h >= height)
                return false;
        }
        return true;
    }
}
