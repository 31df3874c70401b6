/*
 * Derives per-run simulation parameters from a Project: zoom, gauge and density give the render
 * spacing per stitch, while guide bar needle counts and the course count give the grid width per
 * bar face and the height. The constructor also changes the project's guide bar, ordering its bars
 * and, for double Raschel, setting all three needle counts to one shared value. Set_RepeatCount
 * later rescales widths and height by dividing out the old repeat and multiplying in the new one.
 */
using UnityEngine;
using System.Collections.Generic;
using DoubleRaschel;

/// <summary>
/// Project から作り出したシミュレーションのコンテキスト
/// </summary>
public class SimulationContext
{
	public ProjectType  projectType;
    public int	        nHeight;
	public bool			optimization;
	public float		cpc;			//編目密度[CPC]
	public float		WPI;			//ゲージ[WPI]
	public float        nZoom, nSubZoom, TexWidth;
    public int          nFuzz;
	/// <summary>
	/// Grid width per bar face, indexed by BarFace; faces the project type does not use stay 0.
	/// </summary>
	public int []		arrWidth = new int[(int)BarFace.FaceMax] ;

	public float		realDistX, realDistY;

	/// <summary>
	/// Current repeat counts built into arrWidth and nHeight; Set_RepeatCount divides by them, so
	/// they must stay nonzero.
	/// </summary>
	private int			oneRepeatX      = 1;
    private int			oneRepeatY      = 1;
	public bool			span_effect;			// カットパイルの場合セットゾーンの引張を大きくするためのフラグ
	
	public List<int>	frontBarEntry	= new List<int>() ;
	public List<int>	backBarEntry	= new List<int>() ;

	/// <summary>
	/// 指定の Project からシミュレーションのコンテキストを作る
	/// </summary>
	/// <param name="project"></param>
	public SimulationContext( Project project)
	{
        //指導データの最適化
        project.guidebar.OrderingBar();

		// With zoom 36 both clamps are skipped and nSubZoom becomes 360 - 36 * 10 = 0, so the
		// scale factor in realDistX and realDistY is 36.
		int value_Zoom = 36;
		int value_SubZoom = 360;
        
		if (value_Zoom < 1)
		{
			value_Zoom = 1;
			value_SubZoom = 10;
		}
		else if (value_Zoom > 100)
		{
			value_Zoom = 100;
			value_SubZoom = 1000;
		}
       

        //プロジェクト情報から、反映したいデータを抽出

        //繰り返し回数はシミュレーションの必要要素ではない
        //プロジェクトから設定するもののため、プロジェクト情報から
        //データを参照する
        projectType = project.environment.type;

        nZoom = value_Zoom;
        nSubZoom = value_SubZoom - value_Zoom * 10;

        TexWidth = project.simulationInfo.fTexWidth;
        nFuzz = project.simulationInfo.nFuzz;

        // The integer product is taken before dividing by the float width: the defaults give 42 *
        // 28 / 54, about 21.8.
        WPI = project.environment.width * project.environment.wpi / TexWidth;

        cpc = project.simulationInfo.fTexCPC;

        //ダブルラッセルの場合ガイドバーは3本
        //それぞれのガイドバーのステッチ設定連番は種類数をnとして、同じ数
        //できるだけ数を小さくしておきたいため、ダブルラッセルの場合
        //コース密度を大きくして、各ガイドバーのステッチ連番を増やす
        //ピーススーツの場合バーは2本なので、このような操作は必要ない

        //DOT: このような条件式は、それぞれの派生クラスを作成して
        //派生クラス同士の柔軟性を持たすことが望ましい。
        //ただし現在は十分であるので、このまま現時点の実行で終止する。

        
        if (projectType == ProjectType.ProjectDoubleRaschel)
        {
            // The three face needle counts are combined pairwise with DRMath.lcd; a result of 12
            // or less is doubled and written back to the project, so all three faces get the same
            // width.
            int total_complete_needle = DRMath.lcd(project.guidebar.complete_needle_front, project.guidebar.complete_needle_back);
            total_complete_needle = DRMath.lcd(total_complete_needle, project.guidebar.complete_needle_pile);
            if (total_complete_needle <= 12)
            {
                total_complete_needle *= 2;
            }
            project.guidebar.complete_needle_front = total_complete_needle;
            project.guidebar.complete_needle_back = total_complete_needle;
            project.guidebar.complete_needle_pile = total_complete_needle;
        }
        //コース数もコース密度を大きくする条件と同じ理由で
        //大きくする。
        nHeight = project.environment.course * oneRepeatY;
        // Example: the default 8 courses at repeat 1 give 8, which is doubled to 16.
        if (nHeight <= 12)
        {
            nHeight *= 2;
        }

        
		realDistX   = 104.14f / WPI * (nZoom + nSubZoom / 10);
		realDistY   = Common.DOT_PER_CM / cpc * (nZoom + nSubZoom / 10);

        //project がシミュレーション用データに横繰り返し回数と縦繰り返し回数を
        //反映していないため、このデータ構造体を反映
        if (projectType == ProjectType.ProjectTricot)
        {
            arrWidth[(int)BarFace.FaceFront] = project.guidebar.complete_needle_front * oneRepeatX;
            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceFront).Count; ++i)
            {
                frontBarEntry.Add(i);
            }
            
        }
        if (projectType == ProjectType.ProjectDoubleRaschel)
        {
            arrWidth[(int)BarFace.FaceFront] = project.guidebar.complete_needle_front * oneRepeatX;
            arrWidth[(int)BarFace.FaceBack] = project.guidebar.complete_needle_back * oneRepeatX;
            arrWidth[(int)BarFace.FacePile] = project.guidebar.complete_needle_pile * oneRepeatX;
            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceFront).Count; ++i)
			{
                frontBarEntry.Add(i);
			}
            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceBack).Count; ++i)
			{
                backBarEntry.Add(i);
			}
        }
        if (projectType == ProjectType.ProjectJacquard)
        {
            arrWidth[(int)BarFace.FaceBack] = project.guidebar.complete_needle_back * oneRepeatX;
            arrWidth[(int)BarFace.FacePile] = project.guidebar.complete_needle_pile * oneRepeatX;
            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceBack).Count; ++i)
            {
                backBarEntry.Add(i);
            }
        }
	}

	/// <summary>
	/// Integer division stays exact while arrWidth and nHeight change only here. Example: front
	/// width 24 at repeat 1 set to 3 becomes 72; setting 2 next gives 72 / 3 = 24, then 48.
	/// </summary>
	public void Set_RepeatCount(int x, int y) {
		if (projectType == ProjectType.ProjectTricot) {
            arrWidth[(int)BarFace.FaceFront] /= oneRepeatX;
		} else if (projectType == ProjectType.ProjectDoubleRaschel) {
            arrWidth[(int)BarFace.FaceFront] /= oneRepeatX;
            arrWidth[(int)BarFace.FaceBack] /= oneRepeatX;
            arrWidth[(int)BarFace.FacePile] /= oneRepeatX;
		} else if (projectType == ProjectType.ProjectJacquard) {
            arrWidth[(int)BarFace.FaceBack] /= oneRepeatX;
            arrWidth[(int)BarFace.FacePile] /= oneRepeatX;
		}

        nHeight /= oneRepeatY;

        oneRepeatX = x;
        oneRepeatY = y;

		if (projectType == ProjectType.ProjectTricot) {
            arrWidth[(int)BarFace.FaceFront] *= oneRepeatX;
		} else if (projectType == ProjectType.ProjectDoubleRaschel) {
            arrWidth[(int)BarFace.FaceFront] *= oneRepeatX;
            arrWidth[(int)BarFace.FaceBack] *= oneRepeatX;
            arrWidth[(int)BarFace.FacePile] *= oneRepeatX;
		} else if (projectType == ProjectType.ProjectJacquard) {
            arrWidth[(int)BarFace.FaceBack] *= oneRepeatX;
            arrWidth[(int)BarFace.FacePile] *= oneRepeatX;
		}

        nHeight *= oneRepeatY;
	}
}
