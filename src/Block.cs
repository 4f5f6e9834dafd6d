/*
 * Drives one sliding block on the puzzle grid. It works out the block's axis, length and covered
 * cells from its scale, lets the player drag it along that axis, and detects when the main block
 * reaches the exit. Each frame, Update runs CheckSolution for the main block and, while the grid
 * is idle or running, UpdateInput: a block is selected by raycasting onto its car's plane, then
 * pointer positions flow through SetInputDrag and SetInputUp into the touchMode state that
 * UpdateInputUp acts on. Dragging calls MoveBlock, which clamps the block to the grid, undoes
 * steps that overlap another block, and picks car animations and sounds; releasing snaps the block
 * onto cells through SetIJ and records a Move. The static lastTouchedBlock and isMovingBlock are
 * shared by all blocks, so only the selected one handles drag input.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


namespace Qualatra {
	
public class Block : MonoBehaviour {

	/// <summary>
	/// State of the current press: Init until selected, OnDown after selection, OnDrag while the
	/// pointer moves, OnUp on release; UpdateInputUp handles OnUp and turns it back into Init.
	/// </summary>
	public enum TOUCH_MODE {
		Init,
		OnDown,
		OnDrag,
		OnUp
	}

	/// <summary>
	/// Axis the block slides on, chosen in Init from the larger of its local x and y scale; equal
	/// scales give Vertical.
	/// </summary>
	public enum DIRECTION {
		Vertical,
		Horizontal,
	};

	/// <summary>
	/// Shared by all blocks: only the block stored here handles drag and release input, and only
	/// its car shows the splash effect.
	/// </summary>
	public static Block lastTouchedBlock;
	public static bool isMovingBlock;
	/// <summary>
	/// When true, finishing a level neither rates it nor requests the level-completed screen.
	/// </summary>
	public static bool wasHandTutorial = false;
	/// <summary>
	/// Held true for 0.77 s by MovementSplashAquaScooterEffect after MoveBlock is called without
	/// moving the transform.
	/// </summary>
	public bool playSplashAquaEffect = false;

	public int id;
	public bool isMain;
	public DIRECTION direction;
	public TOUCH_MODE touchMode;
	public int countCells;
	/// <summary>
	/// Flat indices (row * Grid.cols + column) of the cells the block covers, sorted ascending so
	/// the first entry is its top or left cell.
	/// </summary>
	public List<int> ij;
	/// <summary>
	/// Block size in world units, snapped to whole cells by Init.
	/// </summary>
	public float scaleWidth;
	public float scaleHeight;
	public CarView cv;

	/// <summary>
	/// Next id to hand out; counts up across every Block created.
	/// </summary>
	static public int lastID = 0;


	bool wasTouch = false;
	bool _flag = false;
	/// <summary>
	/// 0 before finishing, 1 once the exit animation starts, 3 once the level-completed step has
	/// been handled, which stops any further request.
	/// </summary>
	private int exitAnimStep = 0;

	Vector3 currTouchPos;
	/// <summary>
	/// Pointer world position at the previous drag step; MoveBlock moves the block by currTouchPos
	/// minus this.
	/// </summary>
	Vector3 lastTouchPos;
	Vector3 _v3;
	/// <summary>
	/// Block position at selection, used to decide the drag direction and to measure the recorded
	/// move.
	/// </summary>
	Vector3 startedPos;

	/// <summary>
	/// Allowed range of the block centre along its axis, set in Init.
	/// </summary>
	float min;
	float max;
	float _f;
	float _finishedTime = 0;

	Rect rect;

	int iRow = 0;
	int jCol = 0;

	Move move;

	RaycastHit hit;
	Ray ray;
	

	/// <summary>
	/// Creates the cell list before Init, which fills it through SetIJ.
	/// </summary>
	void Awake() {
		ij = new List<int>();

		id = lastID++;

		Init();
	}


	public void Init() {
		playSplashAquaEffect = false;
		touchMode = TOUCH_MODE.Init;
		wasTouch = false;
		
		
		// Example for a horizontal block: with cellWidth 1, an x scale of 2.1 rounds to 2 cells
		// and scaleWidth becomes 2, so on a grid spanning x 0 to 6 the centre may range from 1 to
		// 5.
		if (transform.localScale.x > transform.localScale.y) {
			direction = DIRECTION.Horizontal;
			countCells = Mathf.RoundToInt (transform.localScale.x / Grid.instance.cellWidth);
			scaleWidth = Grid.instance.cellWidth * countCells;
			scaleHeight = Grid.instance.cellHeight;
			
			min = Grid.instance.upperLeftPoint.position.x + scaleWidth * 0.5f;
			max = Grid.instance.lowerRightPoint.position.x - scaleWidth * 0.5f;
		}
		else {
			direction = DIRECTION.Vertical;
			countCells = Mathf.RoundToInt (transform.localScale.y / Grid.instance.cellHeight);
			scaleWidth = Grid.instance.cellWidth;
			scaleHeight = Grid.instance.cellHeight * countCells;
			
			// The vertical range runs up from the grid's bottom edge, so min is the lowest allowed
			// centre y.
			min = Grid.instance.lowerRightPoint.position.y + scaleHeight * 0.5f;
			max = Grid.instance.upperLeftPoint.position.y - scaleHeight * 0.5f;
		}
		
		SetIJ ();
	}
	
	
	/// <summary>
	/// Recomputes the covered cells from the current position and then snaps the block onto them,
	/// which is also how a block is aligned after a drag.
	/// </summary>
	public void SetIJ () {
		ij.Clear();
		
		if (direction == DIRECTION.Horizontal) {
			// Rows count downward from the grid's top edge; clamping maps a block that is partly
			// outside the grid to border cells.
			iRow = (int)((Grid.instance.upperLeftPoint.position.y - transform.position.y) / Grid.instance.cellHeight);
			iRow = Mathf.Clamp(iRow, 0, Grid.instance.rows - 1);
			
			for ( int step = 0; step < countCells; step++ ) {	
				_v3 = transform.position;
				// Samples the centre of the step-th cell from the block's left edge. Example: a
				// 2-cell block centred at x 3 with cellWidth 1 samples x 2.5 and 3.5, giving
				// columns 2 and 3 on a grid starting at x 0; in row 1 of 6 columns that adds 8 and
				// 9.
				_v3.x = _v3.x - scaleWidth * 0.5f + Grid.instance.cellWidth * (step + 0.5f);
				
				jCol = (int)((_v3.x - Grid.instance.upperLeftPoint.position.x) / Grid.instance.cellWidth);
				jCol = Mathf.Clamp(jCol, 0, Grid.instance.cols - 1);
				
				ij.Add (iRow * Grid.instance.cols + jCol);
			}
		}
		else {
			jCol = (int)((transform.position.x - Grid.instance.upperLeftPoint.position.x) / Grid.instance.cellWidth);
			jCol = Mathf.Clamp(jCol, 0, Grid.instance.cols - 1);
			
			for ( int step = 0; step < countCells; step++ ) {	
				_v3 = transform.position;
				// Vertical blocks sample cell centres from the top edge down, so step 0 gives the
				// smallest row.
				_v3.y = _v3.y + scaleHeight * 0.5f - Grid.instance.cellHeight * (step + 0.5f);
				
				iRow = (int)((Grid.instance.upperLeftPoint.position.y - _v3.y) / Grid.instance.cellHeight);
				iRow = Mathf.Clamp(iRow, 0, Grid.instance.rows - 1);
				
				ij.Add (iRow * Grid.instance.cols + jCol);
			}
		}
		// Sorting makes ij[0] the top-left cell, which SetPosition relies on.
		ij.Sort();
		
		
		//fix position
		SetPosition();
	}
	
	
	/// <summary>
	/// Shifts the block so the centre of its top-left cell lands on the position stored for ij[0]
	/// in Grid.cells; z is left unchanged. Does nothing when countCells rounded to 0 and no cells
	/// were found.
	/// </summary>
	void SetPosition() {
		if (ij.Count == 0) return;
		
		_v3 = Vector3.zero;
		_v3.x = transform.position.x - scaleWidth * 0.5f + Grid.instance.cellWidth * 0.5f;
		_v3.x = Grid.instance.cells[ij[0]].x - _v3.x;
		
		_v3.y = transform.position.y + scaleHeight * 0.5f - Grid.instance.cellHeight * 0.5f;
		_v3.y = Grid.instance.cells[ij[0]].y - _v3.y;

		transform.position += _v3;
	}



	/// <summary>
	/// The main block checks for the exit every frame in every grid state, so the finish sequence
	/// keeps running after input stops.
	/// </summary>
	void Update () {
		if (isMain) {
			CheckSolution();
		}		

		if (Grid.STATE.None == Grid.instance.state || Grid.STATE.Running == Grid.instance.state) {
			UpdateInput();

			// The splash effect is only managed in the summer season; in other seasons this code
			// leaves it as it is.
			if ("SUMMER" == Seasons.CURRENT_SEASON_STRING) {
				UpdateSplashAquaScooterEffect();
			}
		}
	}

	/// <summary>
	/// Turns the car's splash object on only when this is the last touched block and either a drag
	/// is in progress or the post-move window is open; otherwise turns it off.
	/// </summary>
	void UpdateSplashAquaScooterEffect() {
		
		if (null == cv) {
			cv = Constructor.instance.FindCarByBlock(this);
		}
		if (null == cv) {
			return;
		}
		if (null == cv.splashAquascooterEffect) {
			return;
		}

		if (playSplashAquaEffect || isMovingBlock) {
			if (this == lastTouchedBlock) {
				cv.splashAquascooterEffect.SetActive (true);
			}
			else {
				cv.splashAquascooterEffect.SetActive (false);
			}
		}
		else {
			cv.splashAquascooterEffect.SetActive (false);
		}
		
	}
	

	/// <summary>
	/// Before the finish, tests overlap with the exit; once the grid state is Finished, plays out
	/// the car's exit and requests the level-completed screen once.
	/// </summary>
	void CheckSolution() {
		if (Grid.instance.state == Grid.STATE.Finished) {
			if (null != cv && null != cv.baby && null != cv.baby.GetComponent<Animation>()) {

				//PLAY CAR ANIMATION "EXIT" WHILE CHECKING STEPS
				if ( !cv.IsPlayingAnims(cv.exitAnims) && exitAnimStep < 3) {
					// For 1.1 s after finishing, with no exit animation playing, the car model
					// walks right at 8.23 units per second, about 9 units in total.
					if ( (Time.time - _finishedTime) <= 1.1f ) {
						//walk with him to fade-out
						cv.baby.transform.position += Time.deltaTime * Vector3.right * 8.23f;
					}
					else {
						exitAnimStep = 3;
						

						// Unlinks car and block so later frames take the branch without a car,
						// which does nothing more because exitAnimStep is 3.
						if (null != cv) {
							cv.block = null;
							cv = null;
						}
						

						// Skipped when a level-completed screen already exists or during the hand
						// tutorial.
						if (null == QualatraLevelCompleted.LevelCompleted.instance && false == wasHandTutorial) {
							Grid.LevelCompleted(true);
						}
					}
				}
				else if ( (Time.time - _finishedTime) > 1.1f && exitAnimStep < 3) {
					exitAnimStep = 3;
					
					if (null == QualatraLevelCompleted.LevelCompleted.instance && false == wasHandTutorial) {
						Grid.LevelCompleted(true);
					}
				}
			}
			else if ( (Time.time - _finishedTime) > 1.1f && exitAnimStep < 3) {
				exitAnimStep = 3;
				
				if (null == QualatraLevelCompleted.LevelCompleted.instance && false == wasHandTutorial) {
					Grid.LevelCompleted(true);
				}
			}
		}
		else {
			//NOT FINISHED YET

			_f = 0.23f; //COEF
			// The block rectangle is centred, with half-extents of 0.23 of its size; the exit
			// rectangle is 0.46 of the exit's scale on each axis, centred in y but lying wholly
			// left of the exit's centre in x.
			if (LibMath.Rect.RectCollideRect(
				transform.position.x - scaleWidth * _f, transform.position.y - scaleHeight * _f, 
				scaleWidth *_f*2, scaleHeight*_f*2, 

				Exit.instance.transform.position.x - Exit.instance.transform.localScale.x*_f*2, Exit.instance.transform.position.y - Exit.instance.transform.localScale.y*_f, 
				Exit.instance.transform.localScale.x*_f*2, Exit.instance.transform.localScale.y*_f*2
				)) {

				// Guards the one-time finish work; _finishedTime starts the 1.1 s timers above.
				if (Grid.instance.state != Grid.STATE.Finished) {
					Grid.instance.state = Grid.STATE.Finished;
					_finishedTime = Time.time;


					//LEVEL COMPLETED
					if (false == Constructor.instance.isEnabled && false == wasHandTutorial) {

						//CURRENT GROUP AND LEVEL
						int group = QualatraLevelManager.LevelManager.GetCurrentGroup();
						int levelInGroup = QualatraLevelManager.LevelManager.GetCurrentLevelInCurrentGroup();


						// Step cancels used, taken as the distance between the solver counter and
						// its per-level limit.
						int usedCounterStepCancels = Mathf.Abs(SolverButton.instance.limitTopCounterForAnyLevel - SolverButton.instance.limitSolverCounter);

						//READ PREVIOUSLY EARNED STARS
						int stars = QualatraLevelManager.LevelManager.GetStars(group, levelInGroup);

						//3rd CASE STARS ACCORDING TIME, NO USED ANY STEP CANCELING
						if (Grid.instance.gameTimeDuration <= Grid.instance.SECONDS_FOR_THREE_STARS && 0 == usedCounterStepCancels) {
							stars = 3;
						}
						//2nd CASE STARS ACCORDING TIME
						else if (Grid.instance.gameTimeDuration <= Grid.instance.SECONDS_FOR_TWO_STARS) {
							stars = 2;
						}
						//1st CASE STARS ACCORDING TIME
						else if (Grid.instance.gameTimeDuration <= Grid.instance.SECONDS_FOR_ONE_STAR) {
							stars = 1;
						}
						else {
							//DEFAULT, AT LEAST 1 STAR
							stars = 1;
						}

						// Score falls as moves × seconds grows, with the product floored at 17.23.
						// Example: 10 moves in 20 s gives 98765.125 / 200 = 493.83, plus 357.54
						// truncates to 851, times 10 = 8510; two cancels then take off 200,
						// leaving 8310. The floor caps the base score at 60890.
						float score = Mathf.Max(17.23f, (Grid.instance.moves.Count * Grid.instance.gameTimeDuration));
						score = (int)(357.5432f + 98765.125f / score) * 10;

						//PENALTY FOR USED STEP CANCELS
						score -= Mathf.Clamp(usedCounterStepCancels, 0, SolverButton.instance.limitTopCounterForAnyLevel) * 100;
						

						//CALL OPEN
						QualatraLevelCompleted.LevelCompleted.needToCheckNewRecord = false;
						// The level-completed screen sends its events to the constructor's object.
						QualatraLevelCompleted.LevelCompleted.eventListener = Constructor.instance.gameObject;
						QualatraLevelCompleted.LevelCompleted.secondsCountPoints = 2.7f; //WE WAIT ...
						QualatraLevelCompleted.LevelCompleted.stars = stars;
						QualatraLevelCompleted.LevelCompleted.score = (int)score;
						QualatraLevelCompleted.LevelCompleted.backgroundTexture = Seasons.instance.GetLevelCompletedSeasonBackground();
						QualatraLevelCompleted.LevelCompleted.hasNewRecord = false;
						
						
						//CAN NOW TO MAKE NEW RECORD
						// A hidden best-score panel is taken to mean there is no stored record
						// yet, so any finish becomes the record. After that, records are compared
						// on the moves × time product, where lower is better.
						if ( false == Grid.instance.bestScorePanel.GetComponent<Renderer>().enabled ) {
							
							QualatraLevelCompleted.LevelCompleted.hasNewRecord = true;
							
							// Stores the record in memory and in the level manager, under keys
							// built from group and level, one for moves and one for time.
							Grid.instance.bestScoreMoves = Grid.instance.moves.Count;
							Grid.instance.bestScoreTimeDuration = Grid.instance.gameTimeDuration;
							
							//SAVE INT AS MOVES COUNT
							QualatraLevelManager.LevelManager.SetInt(
								Grid.BEST_SCORE_TAG + "_Group_" + group.ToString() + "_Level_" + levelInGroup.ToString() + "_MOVES", 
								Grid.instance.moves.Count);
							
							//SAVE FLOAT AS SECONDS
							QualatraLevelManager.LevelManager.SetFloat(
								Grid.BEST_SCORE_TAG + "_Group_" + group.ToString() + "_Level_" + levelInGroup.ToString() + "_TIME", 
								Grid.instance.gameTimeDuration);
							
							//ENABLE BEST SCORE PANEL
							Grid.instance.bestScorePanel.GetComponent<Renderer>().enabled = true;
							// Showing the panel makes the next finish take the comparison branch
							// instead.
							Grid.instance.bestClock.GetComponent<Renderer>().enabled = true;
						}
						else if (Grid.instance.moves.Count * Grid.instance.gameTimeDuration < Grid.instance.bestScoreMoves*Grid.instance.bestScoreTimeDuration) {
							
							QualatraLevelCompleted.LevelCompleted.hasNewRecord = true;
							
							Grid.instance.bestScoreMoves = Grid.instance.moves.Count;
							Grid.instance.bestScoreTimeDuration = Grid.instance.gameTimeDuration;
							
							//SAVE INT AS MOVES COUNT
							QualatraLevelManager.LevelManager.SetInt(
								Grid.BEST_SCORE_TAG + "_Group_" + group.ToString() + "_Level_" + levelInGroup.ToString() + "_MOVES", 
								Grid.instance.moves.Count);
							
							//SAVE FLOAT AS SECONDS
							QualatraLevelManager.LevelManager.SetFloat(
								Grid.BEST_SCORE_TAG + "_Group_" + group.ToString() + "_Level_" + levelInGroup.ToString() + "_TIME", 
								Grid.instance.gameTimeDuration);
						}
					}

					//PLAY EXIT ANIMATION OF THE CAR
					cv = Constructor.instance.FindCarByBlock(this);
					// The exit animation started here is what the Finished branch above checks
					// with IsPlayingAnims.
					if (null != cv) {
						cv.CrossFadeRandomAnim(cv.exitAnims);
					}
					
					//PLAY EXIT ANIMATION
					exitAnimStep = 1;
				}

				return;
			}
		}
	}


	/// <summary>
	/// Every block checks for a new selection each frame; only the selected, pressed block reads
	/// drag and release input. While the hand is enabled, no device input is read here, but that
	/// block still runs UpdateInputUp on its current touchMode.
	/// </summary>
	void UpdateInput() {
		if (!Hand.IsHandEnabled()) {
			CheckSelection ();
		}

		if (this != Block.lastTouchedBlock || !wasTouch) {
			return;
		}

		if (!Hand.IsHandEnabled()) {
			if (Input.touchCount > 0) {
				CheckTouchInput ();
			} else {
				CheckMouseInput ();
			}
		}

		// Runs in the same frame as a release: SetInputUp clears wasTouch only after the check
		// above, so the OnUp handling still happens.
		UpdateInputUp();
	}




	/// <summary>
	/// On release, stops the car's animation and sounds, snaps the block with SetIJ and, if it
	/// moved, records a Move and sets the grid to Running; while dragging, it moves the block one
	/// step.
	/// </summary>
	public void UpdateInputUp() {
		if (TOUCH_MODE.OnUp == touchMode) {
			if (null == cv) {
				cv = Constructor.instance.FindCarByBlock(this);
			}

			//STOP ANIMATION
			if (null != cv && null != cv.baby && null != cv.baby.GetComponent<Animation>()) {
				cv.baby.GetComponent<Animation>().CrossFade("Stop", 0.1f);
			}
			
			
			//SOUNDS
			ActivateHornSound(false);
			
			ActivateStartSound(false);
			
			ActivateMoveSound(false);

			// Plays the stop sound on about a quarter of releases.
			if (UnityEngine.Random.value > 0.75f) {
				ActivateStopSound(true);
			}


			if (null != cv && null != cv.baby) {
				//START END ANIMATION
				if (cv.IsPlayingAnims(cv.moveAnims)) {
					cv.baby.GetComponent<Animation>().Stop();
				}
			}


			touchMode = TOUCH_MODE.Init;
			// Snaps onto the cells under the block before measuring the move.
			SetIJ();

			// A drop back within 0.1 units of the start is not recorded as a move.
			if (Vector3.Distance(startedPos, transform.position) <= 0.1f) {
				//do nothing
				return;
			}
			
			move = new Move();
			move.block = this;
			
			if (move.block.direction == DIRECTION.Horizontal) {
				// Signed displacement in world units along the block's axis, e.g. from x 1.5 to
				// 3.5 gives 2.
				move.vector = transform.position.x - startedPos.x;
			}
			else {
				move.vector = transform.position.y - startedPos.y;
			}
			
			Grid.instance.moves.Add (move);

			//ENABLE SOLVER BUTTON
			SolverButton.instance.needToSolve = true;
			
			if (Grid.instance.state != Grid.STATE.Running) {
				Grid.instance.state = Grid.STATE.Running;
			}
		}
		else if (TOUCH_MODE.OnDrag == touchMode) {
			MoveBlock (true);
		}
	}




	public void SetCurrTouchPos (Vector3 fv3) {
		currTouchPos = fv3;
	}

	public void SetStartedTouchPos (Vector3 fv3) {
		startedPos = fv3;
	}




	/// <summary>
	/// With canMoveTransform true, slides the block by the pointer's movement since the last drag
	/// step, clamped to min..max, and puts it back if that overlaps another block. With false, it
	/// leaves the position alone, opens the 0.77 s splash window and turns the move sound off.
	/// Either way it picks the car animation from the drag direction; it does nothing until a car
	/// is found.
	/// </summary>
	public void MoveBlock(bool canMoveTransform) {
		if (null == cv) {
			cv = Constructor.instance.FindCarByBlock(this);
		}

		if (null == cv) { return; }

		if (false == canMoveTransform) {
			StartCoroutine(MovementSplashAquaScooterEffect(0.77f));
		}


		// Direction is the pointer's position relative to the block's start; an exactly equal
		// coordinate keeps true.
		bool isAddition = true;  //+
		
		_v3 = transform.position;
		
		if (direction == DIRECTION.Horizontal) {
			if (canMoveTransform) {
				transform.position = new Vector3(
					Mathf.Clamp(transform.position.x + (currTouchPos.x - lastTouchPos.x), min, max),
					transform.position.y,
					transform.position.z
					);
			}


			if (currTouchPos.x - startedPos.x > 0) {
				isAddition = true;
			}
			else if (currTouchPos.x - startedPos.x < 0) {
				isAddition = false;
			}


		}
		else {
			if (canMoveTransform) {
				transform.position = new Vector3(
					transform.position.x,
					Mathf.Clamp(transform.position.y + (currTouchPos.y - lastTouchPos.y), min, max),
					transform.position.z
					);
			}


			if (currTouchPos.y - startedPos.y > 0) {
				isAddition = true;
			}
			else if (currTouchPos.y - startedPos.y < 0) {
				isAddition = false;
			}

		}
		
		// On overlap, the horn restarts for one clip length and the block returns to where it was
		// before this step, so blocks stop at each other instead of passing through.
		if (CheckRectIntersect()) {
			//COROUTINE (NOT FUNCTION WITH AUDIO-PLAY) FOR NO "PLAY"-CLIP "UN-PAUSE"-AFTER

			//STOP COROUTINE
			if (null != cv) {
				if (null != cv.hornSound && null != cv.hornSound.GetComponent<AudioSource>() && null != cv.hornSound.GetComponent<AudioSource>().clip) {
					// Stopping by name first restarts the timer, so the horn stays on while
					// collisions go on and ends one clip after the last.
					StopCoroutine("WaitHornSound");
					StartCoroutine("WaitHornSound", cv.hornSound.GetComponent<AudioSource>().clip.length);
				}
			}
			
			transform.position = _v3;
		}

		//anim
		if (null != cv && null != cv.baby && null != cv.baby.GetComponent<Animation>()) {
			if ( false == (cv.baby.GetComponent <Animation>().IsPlaying("Start")) && canMoveTransform ) {
				cv.baby.GetComponent<Animation>().CrossFade("Move", 0.1f);
			}
		}

		ActivateMoveSound(canMoveTransform);


		//IF NOT ONE-DIRECTION CAR, THEN CHANGE ANIMATIONS WHENEVER PLAYER CHANGES DIRECTION
		if (CarView.Orientype.None == cv.orientype) {
			if (false == cv.IsPlayingAnims(cv.moveAnims)) {
				cv.CrossFadeRandomAnim(cv.moveAnims);
			}
			else {
				//do nothing, need not to change animation
			}

			return; //AVOID EXECUTION TO NEXT CODE STEP
		}



		// Front animation when an Up or Right car is dragged in the positive direction or a Down
		// or Left car in the negative; back animation for the opposite cases; an empty name leaves
		// it unset.
		string _animation2Play = string.Empty;

		//1st CASE
		//if UP-DIRECTION CAR and (Input.mouseX > previousInput.mouseX) then - PLAY_FRONT_ANIM, if (<) PLAY_BACK_ANIM
		if (CarView.Orientype.Up == cv.orientype && isAddition && string.Empty != cv.moveFrontAnimName) {
			_animation2Play = cv.moveFrontAnimName;
		}
		//2nd CASE
		//if RIGHT-DIRECTION CAR and (Input.mouseY > previousInput.mouseY) then - PLAY_FRONT_ANIM, if (<) PLAY_BACK_ANIM
		else if (CarView.Orientype.Right == cv.orientype && isAddition && string.Empty != cv.moveFrontAnimName) {
			_animation2Play = cv.moveFrontAnimName;
		}
		//3rd CASE
		//if DOWN-DIRECTION CAR and (Input.mouseX > previousInput.mouseX) then - PLAY_BACK_ANIM, if (<) PLAY_FRONT_ANIM
		else if (CarView.Orientype.Down == cv.orientype && !isAddition && string.Empty != cv.moveFrontAnimName) {
			_animation2Play = cv.moveFrontAnimName;
		}
		//4th CASE
		//if LEFT-DIRECTION CAR and (Input.mouseY > previousInput.mouseY) then - PLAY_BACK_ANIM, if (<) PLAY_FRONT_ANIM
		else if (CarView.Orientype.Left == cv.orientype && !isAddition && string.Empty != cv.moveFrontAnimName) {
			_animation2Play = cv.moveFrontAnimName;
		}
		
		//5th
		//UP, but addition - then back animation, else - front-animation
		else if (CarView.Orientype.Up == cv.orientype && !isAddition && string.Empty != cv.moveBackAnimName) {
			_animation2Play = cv.moveBackAnimName;
		}
		//6th
		//RIGHT, but addition - then back animation, else - front-animation
		else if (CarView.Orientype.Right == cv.orientype && !isAddition && string.Empty != cv.moveBackAnimName) {
			_animation2Play = cv.moveBackAnimName;
		}
		//7th
		//DOWN, but addition - then back animation, else - front-animation
		else if (CarView.Orientype.Down == cv.orientype && isAddition && string.Empty != cv.moveBackAnimName) {
			_animation2Play = cv.moveBackAnimName;
		}
		//8th
		//LEFT, but addition - then back animation, else - front-animation
		else if (CarView.Orientype.Left == cv.orientype && isAddition && string.Empty != cv.moveBackAnimName) {
			_animation2Play = cv.moveBackAnimName;
		}


		// A new animation starts only when no move animation is playing, so a direction change
		// takes effect only after the current move clip stops.
		if (false == cv.IsPlayingAnims(cv.moveAnims) && string.Empty != _animation2Play) {
			List<string> anims = new List<string>();
			anims.Add(_animation2Play);
			cv.CrossFadeRandomAnim(anims);
		}
		else {
			//do nothing, need not to change animation
		}
	}

	IEnumerator WaitHornSound(float hornSeconds) {

		ActivateHornSound (true);
		
		//WAITING
		yield return new WaitForSeconds(hornSeconds);

		ActivateHornSound (false);
	}


	/// <summary>
	/// Turns off any active sound object of the car, whatever the sound setting; does nothing
	/// without a car.
	/// </summary>
	public void DisableAllSounds() {
		if (null != cv) {
			if (null != cv.startSound) {
				if (cv.startSound.activeSelf) {
					cv.startSound.SetActive(false);
				}
			}
			
			if (null != cv.moveSound) {
				if (cv.moveSound.activeSelf) {
					cv.moveSound.SetActive(false);
				}
			}
			
			if (null != cv.stopSound) {
				if (cv.stopSound.activeSelf) {
					cv.stopSound.SetActive(false);
				}
			}
			
			if (null != cv.hornSound) {
				if (cv.hornSound.activeSelf) {
					cv.hornSound.SetActive(false);
				}
			}
		}
	}



	public void ActivateStartSound(bool enableSound) {
		_ActivateSound (_SoundType.StartSound, enableSound);
	}

	public void ActivateMoveSound(bool enableSound) {
		_ActivateSound (_SoundType.MoveSound, enableSound);
	}

	public void ActivateStopSound(bool enableSound) {
		_ActivateSound(_SoundType.StopSound, enableSound);
	}

	public void ActivateHornSound(bool enableSound) {
		_ActivateSound (_SoundType.HornSound, enableSound);
	}

	private enum _SoundType {StartSound, MoveSound, StopSound, HornSound};
	/// <summary>
	/// A SoundsActive setting other than 1 (default 1) blocks turning sounds on but still lets them
	/// be turned off. Objects are toggled only when their state differs, and nothing happens
	/// without a car.
	/// </summary>
	private void _ActivateSound(_SoundType _soundType, bool enableSound) {
		//IF IS NOT ENABLED IN SETTINGS, THEN DO NOT ENABLE
		if (1 != PlayerPrefs.GetInt("SoundsActive", 1)) {
			if (true == enableSound) {
				enableSound = false;
			}
		}

		if (null != cv) {

			switch(_soundType) {
				case Block._SoundType.StartSound:
					if (null != cv.startSound && enableSound != cv.startSound.activeSelf) {
						cv.startSound.SetActive(enableSound);
					}
					break;
				case Block._SoundType.MoveSound:
					if (null != cv.moveSound && enableSound != cv.moveSound.activeSelf) {
						cv.moveSound.SetActive(enableSound);
					}
					break;
				case Block._SoundType.StopSound:
					if (null != cv.stopSound && enableSound != cv.stopSound.activeSelf) {
						cv.stopSound.SetActive(enableSound);
					}
					break;
				case Block._SoundType.HornSound:
					if (null != cv.hornSound && enableSound != cv.hornSound.activeSelf) {
						cv.hornSound.SetActive(enableSound);
					}
					break;
			} //switch
			
		} //if (null != cv)
	}


	IEnumerator MovementSplashAquaScooterEffect( float _secondsToPause ) {
		playSplashAquaEffect = true;
		
		yield return new WaitForSeconds(_secondsToPause);
		
		playSplashAquaEffect = false;
	}


	/// <summary>
	/// True as soon as any other block in Grid.blocks overlaps this one; null entries and the block
	/// itself are skipped.
	/// </summary>
	public bool CheckRectIntersect() {
		foreach (Block b in Grid.instance.blocks) {
			if (this == b || null == b) {
				continue;
			}
			
			//same direction - check colliding
			if (CheckRectIntersect(b)) {
				return true;
			}
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Example: two 1-cell blocks with cellWidth 1 in neighbouring columns each span 0.98, leaving
	/// a 0.02 gap between them.
	/// </summary>
	public bool CheckRectIntersect(Block b) {
		// Half-size times 0.49 leaves a small gap, so blocks in neighbouring cells do not count as
		// touching.
		_f = 0.49f; //initial
		//Something bad are formed in especially compact levels when this value is increased - block can pass other block, that is bad!

		if (LibMath.Rect.RectCollideRect(
			transform.position.x - scaleWidth * _f, transform.position.y - scaleHeight * _f, 
			scaleWidth *_f*2, scaleHeight*_f*2, 

			b.transform.position.x - b.scaleWidth *_f, b.transform.position.y - b.scaleHeight*_f,
			b.scaleWidth *_f*2, b.scaleHeight*_f*2

			)) {
			return true;
		}
		
		return false;
	}


	/// <summary>
	/// Selects this block when a press starts on its car. Only the first touch's Began phase or a
	/// left-button press counts, and a raycast from the cars camera, up to 1000 units on the
	/// car-plane layer, must hit this car's planeView.
	/// </summary>
	void CheckSelection () {
		if (null == Grid.instance || wasTouch) {
			return;
		}
		
		if (null == cv) {
			cv = Constructor.instance.FindCarByBlock(this);
		}
		
		if (null == cv) {
			return;
		}
		
		
		//SAVE THE MousePos/TouchPos (touch device and non-touch device input)
		if (Input.touchCount > 0) {
			if (Input.GetTouch (0).phase.Equals (TouchPhase.Began)) {
				currTouchPos = Camera.main.ScreenToWorldPoint (Input.GetTouch (0).position);
				
				// The ray keeps a zero direction if the cars camera object has no Camera
				// component.
				ray = new Ray(Vector3.zero, Vector3.zero);
				if (null != Grid.instance.carsCameraGameObject.GetComponent<Camera>()) {
					ray = Grid.instance.carsCameraGameObject.GetComponent<Camera>().ScreenPointToRay( Input.GetTouch(0).position );
				}
			} //Input.GetTouch (0).phase.Equals (TouchPhase.Began)
			else {
				return;
			}
		} //if (Input.touchCount > 0)
		else
		if (Input.GetMouseButtonDown(0)) {
			currTouchPos = Camera.main.ScreenToWorldPoint (Input.mousePosition);

			ray = new Ray(Vector3.zero, Vector3.zero);
			if (null != Grid.instance.carsCameraGameObject.GetComponent<Camera>()) {
				ray = Grid.instance.carsCameraGameObject.GetComponent<Camera>().ScreenPointToRay( Input.mousePosition );
			}
		}
		else {
			return;
		}
		

		rect = new Rect (transform.position.x - scaleWidth*0.5f, transform.position.y - scaleHeight*0.5f, scaleWidth, scaleHeight);


		_flag = false;
		if (Physics.Raycast(ray, out hit, 1000.0f, Grid.instance.carPlaneLayer.value)) {
			if (hit.collider.gameObject == cv.planeView.gameObject) {
				_flag = true;
			}
		}

		if ( !_flag ) {
			return;
		}
		

		// Records the start and makes this the block that handles drag and release input.
		touchMode = TOUCH_MODE.OnDown;
		
		startedPos = transform.position;
		
		wasTouch = true;
		
		lastTouchedBlock = this;
		
		isMovingBlock = true;
		
		//anim
		if (null != cv) {
			if (null != cv.baby && null != cv.baby.GetComponent<Animation>()) {
				cv.baby.GetComponent<Animation>().CrossFade("Start", 0.1f);
			}
		}

		//PLAY START SOUND HERE
		ActivateStopSound(false);

		ActivateStartSound(true);
	}
		
	
	
	/// <summary>
	/// A held left button gives a drag step every frame, even without movement, so the per-frame
	/// delta is then zero.
	/// </summary>
	void CheckMouseInput () {
		if (Input.GetMouseButtonUp(0)) {
			SetInputUp();
		}
		else if (Input.GetMouseButton(0)) {
			SetInputDrag(Camera.main.ScreenToWorldPoint (Input.mousePosition));
		}
	}
	
	/// <summary>
	/// Ended or Canceled counts as a release; Moved or Stationary gives a drag step.
	/// </summary>
	void CheckTouchInput () {
		if (Input.GetTouch (0).phase.Equals(TouchPhase.Ended) || Input.GetTouch (0).phase.Equals(TouchPhase.Canceled)) {
			//MODE
			SetInputUp();
		}
		else if (Input.GetTouch(0).phase.Equals(TouchPhase.Moved) || Input.GetTouch(0).phase.Equals(TouchPhase.Stationary)) {
			SetInputDrag(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position));
		}
	}




	/// <summary>
	/// Selects the block without a raycast, using its own position as both the start and the
	/// pointer position.
	/// </summary>
	public void SetInputSelection() {
		touchMode = TOUCH_MODE.OnDown;
		
		currTouchPos = startedPos = transform.position;
		
		wasTouch = true;
		
		lastTouchedBlock = this;

		isMovingBlock = true;
	}

	public void SetInputDrag(Vector3 newTouchPos) {
		touchMode = TOUCH_MODE.OnDrag;
		
		// Keeps the previous pointer position so MoveBlock moves by the difference.
		lastTouchPos = currTouchPos;
		
		currTouchPos = newTouchPos;
	}
	
	public void SetInputUp() {		
		touchMode = TOUCH_MODE.OnUp;
		
		wasTouch = false;

		isMovingBlock = false;
	}

}
}
