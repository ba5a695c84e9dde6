/*
 * Simulates a dynamometer pull for the current car, always in gear index 2. InitDyno frees the
 * rollers, resets speed to that gear's speed at 1000 RPM (at least 20), and precomputes the shown
 * horsepower and graph scale. StartPull charges two gems and switches to Playing. Update then
 * spins the wheels, derives RPM from speed, accelerates and plots the curve. Past red line, a
 * coroutine waits for red line + 500, shows the result and enters SlowingDown, which coasts back
 * to the start speed and calls InitDyno again. CloseDyno returns the rollers to the car's wheels.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using static UserData;
using System;

public class Dyno : MonoBehaviour
{
	private const int DynoGear = 2;
	[SerializeField]
	Transform[] dynoWheels;
	[SerializeField]
	GameCar targetCar;
	[SerializeField]
	RectTransform RPMGauge;
	float CurrentRPM = 0;


	[SerializeField]
	Button StartPullButton;

	float CurrentSpeed;
	float hpPoint;
	float CurrentHP;
	Vector2 Triangle;
	int totalUpgrades;
	/// <summary>
	/// Start speed of the run; SlowingDown ends and the dyno resets once speed falls to it.
	/// </summary>
	float MinSpeed;
	[SerializeField]
	Canvas Result;
	[SerializeField]
	DynamicText ResultText;
	enum DynoState
	{
		Stopped,
		SlowingDown,
		Playing
	}
	DynoState dynoState = DynoState.Stopped;


	/// <summary>
	/// Time.time of the next graph sample.
	/// </summary>
	float nextGraph;

	public void StartPull()
	{
		if (dynoState != DynoState.Stopped)
			return;

		// A balance of 0 or 1 is rejected, so the 2-gem charge below only runs with at least two
		// gems.
		if (User.Currencies.Find(x => x.Type == CurrencyTypes.Diamond).Amount <= 1)
		{
			// Clears any OK callback before showing the notice.
			ScreenManager.Instance.OnNotifOk = null;
			ScreenManager.Instance.ShowNotification("Not enough gems!", "You need 2 gems to use Dyno.");
			return;
		}
		User.AddCurrency(CurrencyTypes.Diamond, -2);

		Graph.Clear();
		dynoState = DynoState.Playing;
		Result.gameObject.SetActive(false);
		StartPullButton.interactable = false;
	}


	public void InitDyno()
	{
		Debug.Log("InitDyno ()");

		foreach (Transform DW in dynoWheels)
		{
			// Detached so the rollers stay put while the car sits on them; CloseDyno reattaches
			// each roller to the car wheel of the same index.
			DW.transform.SetParent(null);
			DW.gameObject.SetActive(true);
		}

		totalUpgrades = User.CarList[User.CurrentCar].TotalUpgrade();
		CurrentRPM = 1000;
		CurrentSpeed = Mathf.Max(targetCar.CData.GetGears[DynoGear].GetSpeedAtRPM(CurrentRPM, targetCar.CData.MaxRPM, totalUpgrades), 20f);
		MinSpeed = CurrentSpeed;
		dynoState = DynoState.Stopped;
		this.enabled = true;

		hpPoint = targetCar.CData.RedLine - 500;
		float gearPower = targetCar.CData.GetGears[DynoGear].SpeedPower(targetCar.CData.GetGears.Count, totalUpgrades);
		HP = gearPower * 100f;
		Debug.Log(HP);

		Triangle.y = HP * 0.03f;
		// Graph extent: HP 300 gives y = 9; hpPoint 6500 gives x = 7500 / 200 - 5 = 32.5.
		Triangle.x =(hpPoint + 1000) / 200 - 5;
		targetCar.EngineSound.masterVolume = SoundManager.CurrentSoundVolume;

		StartPullButton.interactable = true;
	}
	public void CloseDyno()
	{
		for (int i = 0; i < dynoWheels.Length; i++)
		{
			dynoWheels[i].SetParent(targetCar.Wheels[i]);
			dynoWheels[i].gameObject.SetActive(false);
		}
		Result.gameObject.SetActive(false);
		targetCar.EngineSound.masterVolume = 0;
		this.enabled = false;
		Graph.Clear();
	}
	void Update()
	{
		// Index 0 and 1 are the two rollers. RWD skips index 1 and FWD skips index 0; any other
		// Pull spins both. Rollers turn opposite to the car wheels.
		for (int i = 0; i < 2; i++)
		{
			if (i == 1 && targetCar.CData.Pull == "RWD") continue;
			if (i == 0 && targetCar.CData.Pull == "FWD") continue;
			dynoWheels[i].Rotate(new Vector3(0, 0, CurrentSpeed * Time.deltaTime * 20));
		}
		for (int i = 0; i < targetCar.Wheels.Length; i++)
		{
			if (i == 1 && targetCar.CData.Pull == "RWD") continue;
			if (i == 0 && targetCar.CData.Pull == "FWD") continue;
			targetCar.Wheels[i].Rotate(new Vector3(0, 0, -CurrentSpeed * Time.deltaTime * 20));
		}

		// RPM is recomputed from speed every frame, even when stopped, so the gauge and engine
		// sound follow speed.
		CurrentRPM = targetCar.CData.GetGears[DynoGear].GetRPMAtSpeed(CurrentSpeed, targetCar.CData.MaxRPM, totalUpgrades);

		Quaternion rot = new Quaternion();
		// RPM / MaxRPM * (MaxRPM / 8000) reduces to RPM / 8000, so 4000 RPM gives -129 + 15 = -114
		// degrees.
		rot.eulerAngles = new Vector3(0, 0, CurrentRPM / targetCar.CData.MaxRPM * -258 * (targetCar.CData.MaxRPM / 8000) + 15);
		RPMGauge.localRotation = Quaternion.Slerp(RPMGauge.localRotation, rot, Time.deltaTime * 10f);

		if (targetCar.EngineSound != null)
			targetCar.EngineSound.engineCurrentRPM = CurrentRPM;

		if (dynoState == DynoState.Stopped)
			return;
		if (dynoState == DynoState.Playing)
		{
			// Acceleration grows with RPM times gear power; speed is then capped at the gear's top
			// speed.
			float hp = CurrentRPM * targetCar.CData.GetGears[DynoGear].SpeedPower(targetCar.CData.GetGears.Count, totalUpgrades) / 800;
			CurrentSpeed += hp * Time.deltaTime * 1.5f;
			CurrentSpeed = Mathf.Min(CurrentSpeed, targetCar.CData.GetGears[DynoGear].GetModifiedTopSpeed(totalUpgrades));



			if (nextGraph < Time.time)
			{
				float x = (CurrentRPM - 1000) / hpPoint;

				// The interval is 0.05 s until x reaches 0.95, then shrinks toward 0.01 s.
				nextGraph = Time.time + Mathf.Clamp(1f - x, 0.01f, 0.05f);
				Vector2 tri = Triangle * x;
				float y = tri.y + UnityEngine.Random.Range(-0.2f, 0.2f);

				// Past hpPoint the curve stops following the triangle and falls from the last
				// rising value by steps that grow each sample. breakpoint keeps the last rising
				// point for placing the result.
				if (CurrentRPM / hpPoint > 1)
				{
					lasty -= Mathf.Pow(down, 1.1f) / 60;
					down += HP / 200;
					y = lasty;
				}
				else
				{
					breakpoint = new Vector2(tri.x, y);
					lasty = y;
					down = 1;
				}
				Graph.Draw(tri.x, y, 1f, 1f);

			}
			// The null check keeps a single SlowDown coroutine per run.
			if (slowdown == null && CurrentRPM > targetCar.CData.RedLine)
				slowdown = StartCoroutine(SlowDown());
		}
		else
		{
			if (CurrentSpeed > MinSpeed)
			{
				// Coasts down at 15 speed units per second; InitDyno then sets Stopped and
				// re-enables the start button.
				CurrentSpeed -= Time.deltaTime * 15;
				CurrentRPM = targetCar.CData.GetGears[DynoGear].GetRPMAtSpeed(CurrentSpeed, targetCar.CData.MaxRPM, totalUpgrades);
			}
			else
				InitDyno();
		}
	}

	Vector2 breakpoint;
	Coroutine slowdown;
	float down;
	float HP;
	IEnumerator SlowDown()
	{
		// Polls once per second, so the result can appear up to a second after red line + 500.
		while (CurrentRPM < targetCar.CData.RedLine + 500)
			yield return new WaitForSeconds(1);

		dynoState = DynoState.SlowingDown;
		slowdown = null;
		Result.gameObject.SetActive(true);

		// The result label is placed at the graph line position offset by the breakpoint.
		Vector3 pos = Graph.Instance.GetLinePosition + breakpoint;
		pos.z = 5002;
		Result.transform.position = pos;
		ResultText.Set(((int)HP).ToString());
	}
	float lasty;
}
