using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KeepContinue : MonoBehaviour
{
	[SerializeField] GameCar gameCar;//参考にしたいのでゲームカーを参照する

	//Enable処理
	void OnEnable()
	{
		// Each enable starts a fresh three-second timer and stops one left from an earlier enable.
		StopAllCoroutines();
		StartCoroutine(Disable());
	}

	//3秒後に自身を無効にする
	IEnumerator Disable()
	{
		yield return new WaitForSeconds(3.0f);
		// Clearing enabled stops Update, so the car stops being moved.
		enabled = false;
	}

	//Update処理
	void Update()
	{
		gameCar.MoveTheCar();
	}
}
