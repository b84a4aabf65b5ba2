/*
 * A plain serializable record of one scouting arrangement's points and contract terms, with no
 * behaviour.
 */
using System;

using UnityEngine;

[Serializable]
public class ScoutingState
{
	public int Deposit = 0;      // 積まれてるポイント
	public int Salary = 0;       // 給料
	public int Term = 0;         // 契約終了年
	public int Waiting = 0;      // 残り試合数
}
