/*
 * Runs a typing challenge in which random words appear on balloons under a holder and keystrokes
 * are checked letter by letter against the first balloon. Init must find the score label before
 * play starts. StartGame then fills the word pool and spawns up to four balloons. A wrong letter
 * costs a heart, while a finished word adds to the score, is destroyed, and the balloons refill
 * until GameOver stops input.
 */
using Challenges.Scripts;
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Challenges.Managers
{
	public class ChallengeWords01Script : MonoBehaviour
	{
		public GameObject balloonPrefab;
		public Transform balloonsHolder;
		int Score { get; set; }

		private WordScript _wordScript;

		private TextMeshProUGUI _scoreText;

		private readonly int _maxWords = 4;
		private bool _isGameRunning = false;
		private GameObject _activeWord = null;

		private readonly string[] _group1 = new string[] { "lune", "chat", "sol", "pied", "eau", "jour", "nez", "fou", "papa", "maman", "ciel", "ami", "gris", "roue", "joli", "bateau", "souris", "faim", "lait", "main", "soleil", "vent", "livre", "pomme", "nuit", "mur", "clou", "train", "pain", "fil", "fleur", "bleu", "loup", "porte", "bon", "chaton", "sel", "coin", "lion", "chien", "plat", "poire", "fils", "sucre", "ballon", "fouet", "noir", "chou", "grand", "petit", "jeu", "vrai", "coup", "pluie", "lit", "noix", "rond", "patte", "poisson", "camion", "bras", "riz", "feu", "coq", "miel", "poule", "sac", "jupe", "os", "cou", "pas", "paix", "glace", "mer", "bain", "croc", "foin", "cave", "fer", "herbe" };
		private readonly string[] _group2 = new string[] { "plage", "canard", "ecole", "bouche", "arbre", "manger", "table", "velo", "pompe", "mare", "chaise", "lumiere", "froid", "chaud", "calme", "gomme", "genou", "trottoir", "echelle", "aile", "chapeau", "feuille", "fromage", "voiture", "bois", "cheveux", "sourire", "matin", "chemise", "veste", "neige", "moulin", "cheval", "rocher", "valise", "cartable", "tasse", "panier", "fraise", "lunettes", "goutte", "vache", "poulet", "salade", "fille", "garcon", "grenouille", "lapin", "couteau", "fourche", "gateau", "maison", "pierre", "colline", "vague", "carotte", "eclair", "balle", "port", "saison", "eponge", "voile", "chaussure", "chocolat", "hiver", "oiseau", "grenier", "verre", "clavier", "stylo"};

		/// <summary>
		/// Pool of words not yet shown: each spawned word leaves the pool, and CreateGroup tops it
		/// up.
		/// </summary>
		private string[] _activeGroup;

		private void Start()
		{
			Debug.Log("ChallengeWords01Script Start");
		}

		private void Update()
		{
			if (!_isGameRunning)
				return;

			if (Input.anyKeyDown)
				TheLetterPressed();
		}

		public void Init()
		{
			GameObject canvasGO = GameObject.Find("TheCanvas");
			if (canvasGO != null)
			{
				Transform scoreTransform = canvasGO.transform.Find("Score");
				if (scoreTransform != null)
				{
					_scoreText = scoreTransform.GetComponent<TextMeshProUGUI>();
					Score = 0;
					_scoreText.text = ("Score : " + Score.ToString());
				}
				else
					Debug.LogError("Score object not found in Canvas");
			}
			else
				Debug.LogError("Canvas not found");
		}

		public void StartGame()
		{
			_isGameRunning = true;
			CreateGroup();
			AddWords();
		}

		void CreateGroup()
		{
			// Refills only when fewer than four words remain, and puts the fresh list in front of
			// the leftovers, so a leftover word can appear twice.
			if (_activeGroup != null && _activeGroup.Length >= 4)
				return;

			var pix = GameManager.Instance.CurrentChallengeData.Pix;
			// A Pix above 1 draws from the first list alone; a Pix of 1 or less uses both lists.
			var difficultGroup = pix > 1 ? _group1 : _group1.Concat(_group2).ToArray();
			_activeGroup = difficultGroup.Concat(_activeGroup ?? Array.Empty<string>())
				.ToArray();
		}

		void AddWords()
		{
			if (_activeGroup == null)
				return;

			CreateGroup();
			var random = new System.Random();
			while (balloonsHolder.childCount < _maxWords && _activeGroup.Length > 0)
			{
				var index = random.Next(_activeGroup.Length);
				string word = _activeGroup[index];
				GameObject newBalloon = Instantiate(balloonPrefab, balloonsHolder);
				var wordScript = newBalloon.GetComponent<WordScript>();
				wordScript.ShowWord(word);
				// Removes every copy of the chosen word, so a word duplicated by a refill cannot
				// show on two balloons in the same batch.
				_activeGroup = _activeGroup.Where(w => w != word).ToArray();
			}

			if (balloonsHolder.childCount <= 0)
				return;
			_activeWord = balloonsHolder.transform.GetChild(0).gameObject;
			_activeWord.GetComponent<WordScript>().ActiveWord();
		}

		void TheLetterPressed()
		{
			if (_isGameRunning == false || _activeWord == null)
				return;

			// Keys that type no character, such as Shift, leave inputString empty and cost no
			// heart; only the first character typed in the frame is checked.
			var pressedLetters = Input.inputString.ToLower();
			if (string.IsNullOrEmpty(pressedLetters))
				return;

			string pressedLetter = pressedLetters[0].ToString();
			if (!_activeWord.GetComponent<WordScript>().AddLetter(pressedLetter))
			{
				GetComponent<ChallengeInit>().DecreaseHearts();
				return;
			}

			var wordLength = _activeWord.GetComponent<WordScript>().IsWordComplete();
			// A zero result ends the handling without scoring; any other value is added to the
			// score as it is.
			if (wordLength == 0)
				return;

			AudioManager.Instance.PlaySound("GreatSFX");
			Score += wordLength;
			_scoreText.text = ("Score : " + Score.ToString());

			StartCoroutine(DestroyWordAndAddWords());
		}

		IEnumerator DestroyWordAndAddWords()
		{
			// AddWords counts the holder's children, so the refill waits until the balloon's
			// destroy coroutine finishes and a further quarter second has passed.
			yield return StartCoroutine(_activeWord.GetComponent<WordScript>().DestroyWord());
			yield return new WaitForSeconds(0.25f);
			AddWords();
		}

		public int GameOver()
		{
			_isGameRunning = false;
			return Score;
		}
	}
}
