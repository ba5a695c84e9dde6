/*
 * Drives one car: the local player, a networked opponent (IsOtherPlayer) or an AI. Each frame,
 * Update calls MoveTheCar, which steps speed and RPM through CalculateAfter using Torque and
 * GetSpeedVelocity, then spins the wheels, tilts the body and feeds the engine sound. Afterwards
 * the player updates the RPM pointer and network status, and the AI shifts near red line. Crossing
 * FinishLine records the finish time and ends the race. ChangeGear clamps the gear, rewards shifts
 * near red line and plays shift sounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using static CarData;
using UnityEngine.UI;
using System;
using static UserData;

public class GameCar : MonoBehaviour
{
	public SpriteRenderer RendererBack, RendererBody, RendererTireFront, RendererTireBack;
	public Image ImageBack, ImageBody, ImageFireFront, ImageTireBack;
	public CarData.Car CData;
	int TotalUpgrades;
	UserData.Car _UserData;
	/// <summary>
	/// The setter caches the upgrade total used by every speed and power lookup; it must be set
	/// before racing.
	/// </summary>
	public UserData.Car UData
	{
		set
		{
			_UserData = value;
			TotalUpgrades = value.TotalUpgrade();
		}
		get
		{
			return _UserData;
		}
	}

	public Vector3 DefaultPosition;
	public RealisticEngineSound_mobile EngineSound;
	public AudioClip GearShipClip;
	public AudioClip TurboShiftClip;

	int _CurrentGear;
	/// <summary>
	/// The display is 1-based; any gear above 0 turns off the gas particles.
	/// </summary>
	public int CurrentGear
	{
		set
		{
			_CurrentGear = value;
			if (IsPlayer)
				ScreenManager.Instance.CurrentGear.text = (value + 1).ToString();

			if (value > 0)
				EnableGas(false);
		}
		get
		{
			return _CurrentGear;
		}
	}

	public Slider MinimapTarget;
	public Transform FinishLine;
	public float speed;
	public float rpm;
	public bool IsPlayer;
	public bool IsOtherPlayer;

	public Transform[] Body;
	public Transform[] Wheels;

	/// <summary>
	/// Example: localPosition.x 10 with StartOffset 2 gives 12; SetProperPosition(12) restores 10.
	/// </summary>
	public float GetProperPosition()
	{
		return transform.localPosition.x + CData.StartOffset;
	}
	public void SetProperPosition(float v)
	{
		Vector3 pos = transform.localPosition;
		pos.x = v - CData.StartOffset;
		transform.localPosition = pos;
	}

	IEnumerator PowerShiftClose()
	{
		ScreenManager.Instance.PowerShift.aSpeed = 10;
		yield return new WaitForSeconds(0.2f);
		ScreenManager.Instance.PowerShift.Open(false);
		ScreenManager.Instance.PowerShift.aSpeed = 3;
		yield return new WaitForSeconds(0.2f);
		ScreenManager.Instance.PowerShift.aSpeed = 2;
	}
	public void ChangeGear(int Value)
	{
		if (Manager.CurrentGameStatus != Manager.GameStatus.Started)
			return;
		int previousGear = CurrentGear;
		// The setter runs for both assignments, and the second clamps the gear to 0..count-1.
		CurrentGear += Value;
		CurrentGear = Mathf.Clamp(CurrentGear, 0, CData.GetGears.Count - 1);
		if (previousGear == CurrentGear)
			return;

		if (IsPlayer)
		{
			Debug.Log("RPM: " + rpm+"  RedLine: "+ CData.RedLine);
			if (rpm <= CData.RedLine + 250 && rpm >= CData.RedLine - 250)
			{
				Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.XPerfectShifts, 1);
				ScreenManager.Instance.PowerShift.Open(true);
				StartCoroutine(PowerShiftClose());
			}
		}
		if (IsPlayer) ScreenManager.Instance.GearUpTutorial.Open(false);
		if (IsPlayer)
			Gauges.boostRotation = 0;
		GetComponent<AudioSource>().PlayOneShot(GearShipClip, 1);
		if (_UserData.GetLevel(UserData.Car.Item.ItemType.Turbo) > 1)
			GetComponent<AudioSource>().PlayOneShot(TurboShiftClip, 0.4f);

		// Resets body tilt, which regrows by 80 per second up to 220. Zeroing nextSync forces a
		// status update on the next player frame.
		tRot = 50;
		rpm = Mathf.Clamp(rpm, 2000, CData.MaxRPM);
		nextSync = 0;
	}

	public float Friction = 1f;
	public float GetSpeedVelocity
	{
		get
		{
			// Online, a car that is not the player gets 0.85x speed gain while the local user's
			// Level currency is below 3.
			float velocity = (Torque) - Time.deltaTime * Friction;
			float factor;
			if (Manager.CurrentGameType == Manager.GameType.Online && !IsPlayer && User.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount < 3)
				factor = 0.85f;
			else
				factor = 1f;
			return velocity * factor;

		}
	}

	public float SimulateX;
	float tRot;
	public float Torque
	{
		get
		{
			float factor;
			// Online, the player gets 1.3x torque while Level is below 2. Torque is divided by 800
			// below red line and by 2400 at or above. Example: rpm 4000 and power 1.2 give 6 times
			// deltaTime.
			if (Manager.CurrentGameType == Manager.GameType.Online && IsPlayer && User.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount < 2)
				factor = 1.3f;
			else
				factor = 1f;
			return factor * rpm * CData.GetGears[CurrentGear].SpeedPower(CData.GetGears.Count, TotalUpgrades) * Time.deltaTime / (800 * (rpm < CData.RedLine ? 1 : 3));
		}
	}
	public Vector3 CameraOffset;
	public double _Finish = -1;
	public float CalculateRPM()
	{
		return Mathf.Clamp(CData.GetGears[CurrentGear].GetRPMAtSpeed(speed, CData.MaxRPM, TotalUpgrades), 1500, CData.MaxRPM);

	}
	/// <summary>
	/// Steps in deltaTime increments over |sec|, one step when sec equals deltaTime. A negative sec
	/// reverses the speed change. Above Limiter, speed drops by 1 each step. Position advances
	/// speed / 5 per second.
	/// </summary>
	public float CalculateAfter(float currentPos, float sec, ref float _rpm, ref float _speed)
	{
		_rpm = 0;
		for (float i = 0; i < Mathf.Abs(sec); i += Time.deltaTime)
		{
			_rpm = CalculateRPM();
			if (_rpm > CData.Limiter)
			{
				_speed -= 1f;
				if (IsPlayer) ScreenManager.Instance.PowerShift.Open(false);
			}
			if (Manager.CurrentGameStatus == Manager.GameStatus.Started)
				_speed += GetSpeedVelocity * (sec > 0 ? 1 : -1);

			_speed = Mathf.Clamp(speed, 20f, CData.GetGears[CurrentGear].GetModifiedTopSpeed(TotalUpgrades));
			currentPos += _speed / 5 * Time.deltaTime;
		}
		return currentPos;
	}


	public List<ParticleSystem> GasParticle;
	public void EnableGas(bool Value = true)
	{
		foreach (var item in GasParticle)
		{
			var em = item.emission;
			em.enabled = Value;
		}
	}

	public KeepContinue keepContinue;
	[HideInInspector]
	public bool OnlineWon;
	public float AISkill;
	float nextSkill;
	Vector3 pos;
	void Update()
	{
		if (Manager.CurrentGameStatus == Manager.GameStatus.NotPlaying)
			return;

		if (_Finish >= 0) return;

		if (!IsOtherPlayer && !IsPlayer)
			if (nextSkill < Time.time)
			{
				nextSkill = Time.time + 2f;
				// Re-rolled every 2 s; shifting at RedLine plus a random value within ±AISkill
				// varies the AI's shift point.
				AISkill = UnityEngine.Random.Range(-320, 320);
			}

		MoveTheCar();

		if (IsPlayer)
		{
			Quaternion rot = new Quaternion();
			rot.eulerAngles = new Vector3(0, 0, rpm / CData.MaxRPM * -258 * (CData.MaxRPM / 8000) + 15);
			ScreenManager.Instance.RPMPointer.localRotation = Quaternion.Slerp(ScreenManager.Instance.RPMPointer.localRotation, rot, Time.deltaTime * 10f);
			if (Valvizo.Network.IsConnected && Valvizo.Network.IsInLobby)
			{
				if (nextSync < Time.time)
				{
					nextSync = Time.time + Valvizo.Network.RefreshRate;
					Manager.Instance.UpdateUserStatus();
				}
			}


			if (rpm >= CData.RedLine - 100 && CurrentGear < CData.GetGears.Count - 1 && UserData.IsTutorial && !ScreenManager.Instance.GearUpTutorial.activeSelf)
				ScreenManager.Instance.GearUpTutorial.Open(true);
		}
		else if (!IsOtherPlayer)
		{
			if (rpm >= CData.RedLine + UnityEngine.Random.Range(-AISkill, AISkill))
				ChangeGear(1);
		}

		// 0 when the proper position is 0, 1 at the finish line.
		MinimapTarget.value = 1f - (FinishLine.localPosition.x - GetProperPosition()) / FinishLine.localPosition.x;
		if (FinishLine.localPosition.x < GetProperPosition())
		{

			// An opponent's finish time is not taken here; the player's finish also ends the game
			// as won.
			if (!IsOtherPlayer)
			{
				_Finish = (DateTime.Now - Manager.RaceStartTime).TotalSeconds;
				this.enabled = false;
			}
			if (IsPlayer)
				Manager.Instance.EndGame(true);

			keepContinue.enabled = true;
		}

	}
	public float nextSync;

	void LateUpdate()
	{
		if (IsPlayer)
		{
			if (Manager.CurrentGameStatus != Manager.GameStatus.NotPlaying)
			{
				pos = transform.position;
				pos.z = -10;
				// The camera is kept at z = -10 plus CameraOffset.
				Camera.main.transform.position = pos + CameraOffset;
			}
		}
	}
	public void MoveTheCar()
	{

		float posX = transform.localPosition.x;
		if (IsOtherPlayer && CurrentGear > 0)
			posX = Mathf.Lerp(posX, SimulateX, Time.deltaTime * 60);
		posX = CalculateAfter(posX, Time.deltaTime, ref rpm, ref speed);
		transform.localPosition = new Vector2(posX, transform.localPosition.y);

		for (int i = 0; i < Wheels.Length; i++)
			Wheels[i].Rotate(new Vector3(0, 0, -speed * Time.deltaTime * 20));

		tRot += Time.deltaTime * 80;
		tRot = Mathf.Clamp(tRot, 0, 220);

		Quaternion rot = new Quaternion();
		// Tilt is sqrt(rpm) / MaxRPM scaled by tRot.
		rot.eulerAngles = new Vector3(0, 0, Mathf.Sqrt(rpm) / CData.MaxRPM * tRot);
		for (int i = 0; i < Body.Length; i++)
			Body[i].rotation = Quaternion.Slerp(Body[i].rotation, rot, Time.deltaTime * 5f);

		if (EngineSound != null)
			EngineSound.engineCurrentRPM = Manager.CurrentGameStatus == Manager.GameStatus.Counting ? 4000 : rpm;
	}
}
