/*
 * Drives a computer-controlled player once per Update as a small state machine: in Moving it
 * follows a list of pixel waypoints, and in Tracking it stands still, turns toward its current
 * enemy and fires. Targets and routes come from the host. The class raises events (SelectEnemy,
 * SelectTarget, CheckCellIsEmpty, CanSeeTarget, CheckExists) for the host to answer, and takes
 * targets and routes back through SelectNextTarget and SetPath. SetPath turns a parent-linked cell
 * chain into waypoints and switches to Moving. CheckPosition removes each waypoint once the player
 * comes within 3 pixels of it, and switches back to Tracking after the last one. SetDifficulty
 * sets the roll values that decide how often the player fires, retaliates, chases powerups and
 * walks into mines.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SuperShootEmUp.Components
{
    public class CpuPlayer : Player
    {
        /// <summary>
        /// Waypoints in pixels, with the next one first; CheckPosition removes the head on arrival,
        /// and an empty list seen in CalculateMove drops the move target.
        /// </summary>
        private List<Point> _path = new List<Point>();
        /// <summary>
        /// Angle to aim at: in Tracking it is the angle to the enemy, and in Moving it is the angle
        /// to the next waypoint, recomputed only once the player faces within 10 of the previous
        /// value.
        /// </summary>
        private double _targetAngle;
        /// <summary>
        /// Multiplies the step in GetNextPosition: 0.1 while turning more than 10 away from the
        /// waypoint, otherwise 1.0, so the player nearly halts to turn.
        /// </summary>
        private double _speedMod = 1;
        /// <summary>
        /// While false, every Update raises SelectTarget; MoveToNewTarget sets it, and it is
        /// cleared on an empty path, a stopped player, a lined-up powerup or an empty target list.
        /// </summary>
        private bool _hasTargetToMoveTo;
        /// <summary>
        /// Updates since MoveToNewTarget; PickNewEnemy only asks for a new enemy once this passes
        /// StayOnPathTime.
        /// </summary>
        private int _timeOnPath;
        /// <summary>
        /// Weighted shot count at the current enemy, reset by SetEnemy; CalculateTracking gives up
        /// on the enemy when it reaches MaxFiringAtCurrentTarget.
        /// </summary>
        private int _shotsAtCurrentTarget;
        /// <summary>
        /// Set while turning, so that a single random aim offset is applied when the turn finishes
        /// rather than on every aligned tick.
        /// </summary>
        private bool _randomizeAngle;

        /// <summary>
        /// Returns the live list, not a copy, so any change made through it alters the route being
        /// followed.
        /// </summary>
        public List<Point> Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Per-tick turn step shared by tracking and moving: four more than the base TurningSpeed.
        /// </summary>
        public double TurningSpeedX
        {
            get { return TurningSpeed + 4.0; }
        }

        public CpuState State { get; set; }

        public int PickNewEnemySpeed { get; set; } // 1 = every update, 2 = every 2nd update, etc.
        public int StayOnPathTime { get; set; } // how long to go on our current path (maybe its a long walk across the screen)
        public int MoveAndFire { get; set; } // chance to fire when moving
        public int ConsecutiveFiring { get; set; } // chance to fire when stopped, then firing many times
        public int MaxFiringAtCurrentTarget { get; set; } // set to larger value for weaker cpu weapons
        public int ChanceGrabPowerups { get; set; } // chance to go for a powerup
        public int ChanceShootDestructibles { get; set; } // chance to shoot a destructable
        public int ChanceGetOtherPlayers { get; set; }// chance to go attack a player
        public int ChanceRetaliate { get; set; } // chance to auto select another player/destructable when hit
        public int ChanceWalkIntoMine { get; set; }

        /// <summary>
        /// Hosts answer through the args: CheckCellIsEmpty sets Cancel and MineInWay for the next
        /// step, and CanSeeTarget sets Cancel when the Source cannot be seen.
        /// </summary>
        public event GameVisualEventHandler SelectTarget;
        public event GameVisualEventHandler SelectEnemy;
        public event GameVisualEventHandler CheckExists;
        public event GameVisualEventHandler CheckCellIsEmpty;
        public event GameVisualEventHandler CanSeeTarget;

        /// <summary>
        /// Starts in Tracking, so early Updates aim at an enemy until SetPath supplies a route.
        /// </summary>
        public CpuPlayer(string image, int count, int frameDelay) : base(image, count, frameDelay)
        {
            State = CpuState.Tracking;
        }

        /// <summary>
        /// Every Chance value is the N of a 1 in N roll, so a smaller number makes the behaviour
        /// more frequent: with ChanceGrabPowerups of 1 at expert, the powerup roll always passes
        /// while the shield is off. A value outside 0 to 4 matches no case and changes nothing.
        /// </summary>
        public void SetDifficulty(int diff)
        {
            switch (diff)
            {
                case 0: //easy 
                    PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 10;
                    ChanceGrabPowerups = 5;
                    ChanceShootDestructibles = 3;
                    ChanceGetOtherPlayers = 6;
                    ChanceRetaliate = 5;
                    ChanceWalkIntoMine = 3;
                    break;
                case 1: // normal
                    PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
                    ChanceGrabPowerups = 2;
                    ChanceShootDestructibles = 3;
                    ChanceGetOtherPlayers = 6;
                    ChanceRetaliate = 7;
                    ChanceWalkIntoMine = 3;
                    // Levels above easy grant starting powerups at the moment SetDifficulty is
                    // called.
                    PickUp(PowerupType.Speed);
                    PickUp(PowerupType.Wheel);
                    break;
                case 2: // hardish 
                    PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
                    ChanceGrabPowerups = 7;
                    ChanceShootDestructibles = 8;
                    ChanceGetOtherPlayers = 2;
                    ChanceRetaliate = 3;
                    ChanceWalkIntoMine = 4;
                    PickUp(PowerupType.Speed);
                    PickUp(PowerupType.Wheel);
                    PickUp(PowerupType.Speed);
                    PickUp(PowerupType.Wheel);
                    break;
                case 3: // hard
                    PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
                    ChanceWalkIntoMine = 4;
                    ChanceGrabPowerups = 6;
                    ChanceShootDestructibles = 1;
                    ChanceGetOtherPlayers = 7;
                    ChanceRetaliate = 5;
                    PickUp(PowerupType.Wheel);
                    break;
                case 4: // expert
                    PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
                    ChanceWalkIntoMine = 5;
                    ChanceGrabPowerups = 1;
                    ChanceShootDestructibles = 1;
                    ChanceGetOtherPlayers = 3;
                    ChanceRetaliate = 3;
                    PickUp(PowerupType.Speed);
                    PickUp(PowerupType.Wheel);
                    PickUp(PowerupType.Speed);
                    PickUp(PowerupType.Wheel);
                    PickUp(PowerupType.Rocket);
                    break;
            }
        }

        /// <summary>
        /// Per tick, first makes sure there is something to move to or aim at, then runs the
        /// current state's step, then firing, energy and powerups; UpdateImmunity runs even for a
        /// dead player.
        /// </summary>
        public override void Update()
        {
            GameVisualEventArgs e = new GameVisualEventArgs();
            if (IsDead == false)
            {
                if (_hasTargetToMoveTo == false)
                {
                    if (Enemy == null)
                    {
                        // 200 exceeds StayOnPathTime (100 at every level), so the PickNewEnemy
                        // call just below passes its time check.
                        _timeOnPath = 200;
                        PickNewEnemy(); // pick a new Enemy if we collide with a wall due to another CPU picking a new target as it past
                    }
                    if (SelectTarget != null)
                    {
                        // The current enemy is passed as Source even when PickNewEnemy left it
                        // null.
                        e.Source = Enemy;
                        SelectTarget(this, e);
                    }
                }
                else
                {
                    // Counts time on the current path for the StayOnPathTime check in
                    // PickNewEnemy.
                    ++_timeOnPath;
                }

                if (Enemy != null && CheckExists != null)
                {
                    // Cancel is cleared before raising, so the handler starts from a known value.
                    e.Cancel = false;
                    CheckExists(this, e);
                }

                switch (State)
                {
                    case CpuState.Moving:
                        CalculateMove();
                        break;
                    case CpuState.Tracking:
                        CalculateTracking();
                        break;
                    case CpuState.Camping:
                        CalculateCamping();
                        break;
                }
                UpdateFiring();
                base.UpdateEnergyRecovery();
                UpdatePowerups();
            }
            UpdateImmunity();
        }

        public void CalculateCamping()
        {
        }

        /// <summary>
        /// Turns toward the enemy by at most TurningSpeedX per tick while stopped, then fires. With
        /// a TurningSpeed of 2 the step is 6, so a difference of 20 takes three turning ticks (14,
        /// 8, 2) before the aim settles.
        /// </summary>
        public void CalculateTracking()
        {
            // Computed once and used both for the give-up check and for the no-enemy reselect, so
            // those run only on ticks where TurnToUpdate holds.
            bool doTurn = TurnToUpdate();

            // With mines the player doesn't aim: it fires where it stands and asks for a new enemy
            // on every tick.
            if (WeaponType == WeaponType.Mine)
            {
                Fire(false);
                PickNewEnemy();
                return;
            }

            if (Enemy != null)
            {
                if (Enemy.IsDead == false)
                {
                    _targetAngle = Common.CalculateAngle(new Point(x, y), new Point(Enemy.x, Enemy.y));
                    if (IsStopped == false)
                    {
                        Stop(); // now were tracking/firing
                    }
                    double angleDiff = Common.CalculateDifferenceBetweenAngles(Rotation, _targetAngle);
                    if (angleDiff > TurningSpeedX)
                    {
                        _randomizeAngle = true;
                        Rotation += TurningSpeedX;
                    }
                    else if (angleDiff < -TurningSpeedX)
                    {
                        _randomizeAngle = true;
                        Rotation -= TurningSpeedX;
                    }
                    else
                    {
                        if (_randomizeAngle == true)
                        {
                            // add some randomness to angle so it doesnt keep shooting in a straight line all the time
                            Rotation = _targetAngle + (2.0 - ((Common.Random.NextDouble() * 4.0))); // -2.0 to 2.0 
                        }
                        // Cleared after the first aligned tick, so the offset is rolled once per
                        // turn and not on every tick.
                        _randomizeAngle = false;
                        if ((Enemy is Powerup) == false)
                        {
                            // Gives up after MaxFiringAtCurrentTarget weighted shots: at 12, a
                            // machine gun gives up after 12 shots and a rocket after 3 (5, 10,
                            // 15).
                            if (doTurn == true && _shotsAtCurrentTarget >= MaxFiringAtCurrentTarget)
                            {
                                // cant get over an obstruction?
                                _shotsAtCurrentTarget = 0;
                                PickNewEnemy();
                            }
                            else if (Common.Random.Next(ConsecutiveFiring) != ConsecutiveFiring - 1 && Fire(false))
                            {
                                // Reached when the roll misses the top value of
                                // Next(ConsecutiveFiring), about 5 ticks in 6 at every level, and
                                // Fire returns true; only those shots are counted.
                                switch (WeaponType)
                                {
                                    case WeaponType.MachineGun:
                                        _shotsAtCurrentTarget++;
                                        break;
                                    case WeaponType.Rocket:
                                        _shotsAtCurrentTarget += 5;
                                        break;
                                    case WeaponType.Mine:
                                        _shotsAtCurrentTarget += 20;
                                        break;
                                    case WeaponType.Laser3:
                                        _shotsAtCurrentTarget += 5;
                                        break;
                                    case WeaponType.Plasma:
                                        _shotsAtCurrentTarget += 5;
                                        break;
                                    default:
                                        _shotsAtCurrentTarget++;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Clearing the flag makes the next Update raise SelectTarget for the
                            // powerup, so the player can move onto it.
                            _hasTargetToMoveTo = false;
                            // run into the powerup instead of shooting!
                        }
                    }
                }
                else
                {
                    // SetEnemy(null) also resets the shot count, and the next Update then calls
                    // PickNewEnemy if no move target is held.
                    SetEnemy(null);
                }
            }
            else if (doTurn == true)
            {
                PickNewEnemy(); // this wont happen very often anyway
            }
        }

        /// <summary>
        /// After the base class applies the hit, a 1 in ChanceRetaliate roll makes a surviving
        /// player respond.
        /// </summary>
        public override void Hit(Bullet bullet)
        {
            base.Hit(bullet);

            if (IsDead == false && Common.Random.Next(ChanceRetaliate) == 0)
            {
                if (WeaponType == WeaponType.Mine)
                {
                    PickNewEnemy();
                }
                else
                {
                    // Assigning Enemy directly, not through SetEnemy, keeps _shotsAtCurrentTarget;
                    // Tracking makes the player stop and aim at the attacker from where it stands.
                    Enemy = bullet.Owner; // chance to shoot back at our attacker
                    ChangeState(CpuState.Tracking);
                }
            }
        }

        /// <summary>
        /// Clears the enemy without SetEnemy, so the shot count stays until the next SetEnemy. If
        /// PickNewEnemy's checks fail, Update's null-enemy branch retries later.
        /// </summary>
        public override void EnemyDied()
        {
            Enemy = null;
            PickNewEnemy();
        }

        /// <summary>
        /// Each target change made through here starts a fresh shot count for the give-up rule in
        /// CalculateTracking.
        /// </summary>
        public override void SetEnemy(Destructable enemy)
        {
            _shotsAtCurrentTarget = 0;
            base.SetEnemy(enemy);
        }

        /// <summary>
        /// Raises SelectEnemy only when the StayOnPathTime check and a 1 in PickNewEnemySpeed roll
        /// both pass; otherwise the call does nothing and the current target stays.
        /// </summary>
        public void PickNewEnemy()
        {
            Common.Debug("PickNewEnemy");

            if (_timeOnPath > StayOnPathTime && Common.Random.Next(PickNewEnemySpeed) == 0)
            {
                if (SelectEnemy != null)
                {
                    GameVisualEventArgs e = new GameVisualEventArgs();
                    SelectEnemy(this, e);
                }
            }
        }

        /// <summary>
        /// Builds the path by following Parent links back from endCell and converts grid cells to
        /// pixels at 32 per cell. A null endCell (no path found) gives an empty path, and the
        /// player stays where it is and tracks its enemy.
        /// </summary>
        public void SetPath(CellRef endCell, bool firstPath)
        {
            CellRef current = endCell;

            if (endCell == null)
            {
                ChangeState(CpuState.Tracking);
                _path.Clear();
                return;
            }
            _path.Clear();

            // Following Parent links gives cells from end to start, so inserting at index 0 orders
            // the list start to end: cells (1,1), (2,1), (3,1) become three points with (1,1)
            // first.
            while (current != null)
            {
                _path.Insert(0, new Point(current.X * PathFindingMap.CellWidth, current.Y * PathFindingMap.CellHeight));
                current = current.Parent;
            }
            if (_path.Count > 1)
            {
                _path.RemoveAt(0); // remove first point since we normally will be on it
            }

            // Places the player on the path start.
            if (firstPath == true)
            {
                x = _path[0].X;
                y = _path[0].Y;
                // Facing is set only when a second waypoint exists to aim at.
                if (_path.Count > 1)
                {
                    Rotation = Common.CalculateAngle(new Point(x, y), _path[1]);
                }
            }

            // Switches to Moving even for a one-point path; CheckPosition returns to Tracking once
            // that point is reached.
            MoveToNewTarget();
        }

        /// <summary>
        /// Zeroing _timeOnPath holds off PickNewEnemy for StayOnPathTime updates, so a fresh route
        /// isn't dropped at once.
        /// </summary>
        public void MoveToNewTarget()
        {
            _hasTargetToMoveTo = true;
            _timeOnPath = 0;
            ChangeState(CpuState.Moving);
            Start();
        }

        /// <summary>
        /// One step along the path: the player moves on its current heading, turns toward
        /// _targetAngle, and only when facing within 10 does it ask the host whether the next cell
        /// is clear and re-aim at the next waypoint.
        /// </summary>
        public void CalculateMove()
        {
            if (_path.Count == 0 || IsStopped == true)
            {
                // Dropping the flag makes the next Update raise SelectTarget for a new route.
                _hasTargetToMoveTo = false;
            }
            else
            {
                // On a TurnToUpdate tick, the top value of Next(MoveAndFire) (1 in 60 at every
                // level) lets a player without an enemy look for one while moving.
                if (TurnToUpdate() == true && Common.Random.Next(MoveAndFire) == MoveAndFire - 1)
                {
                    if (Enemy == null)
                    {
                        PickNewEnemy(); // fire at other player while were moving
                    }
                }

                double angleDiff = 0;
                if (Rotation != _targetAngle)
                {
                    angleDiff = Common.CalculateDifferenceBetweenAngles(Rotation, _targetAngle);
                    if (angleDiff != 0)
                    {
                        // Direction is only refreshed while turning; once aligned, it keeps the
                        // last heading.
                        Direction = GetDirection(new Point(0, -1)); // before rotation update
                    }
                }

                // The override ignores the direction and the flag passed here and steps along
                // Direction.
                Point p = GetNextPosition(new Point(0, -1), Rotation, false);
                x = p.X; // this only check collision/moves so shouldnt screw up our rotation stuff out here
                y = p.Y;

                // More than 10 off: the player rotates by a TurningSpeedX step while moving at a
                // tenth of its speed, so it turns almost in place.
                if (angleDiff > 10)
                {
                    Rotation += TurningSpeedX;
                    _speedMod = 0.1;
                }
                else if (angleDiff < -10)
                {
                    Rotation -= TurningSpeedX;
                    _speedMod = 0.1;
                }
                else
                {
                    _speedMod = 1.0;
                    Rotation = _targetAngle;
                    // Checked again because the step above may have used up the last waypoint in
                    // CheckPosition.
                    if (_path.Count > 0)
                    {
                        // are we reached last point in path?
                        GameVisualEventArgs e = new GameVisualEventArgs();
                        CheckCellIsEmpty(this, e);
                        // Cancels the stop on a 1 in ChanceWalkIntoMine roll when a mine is in
                        // the way, so a lower ChanceWalkIntoMine means the player walks into mines
                        // more often.
                        if (e.MineInWay == true && Common.Random.Next(ChanceWalkIntoMine) == 0)
                        {
                            e.Cancel = false;
                        }

                        // Not cancelled: the player re-aims at the next waypoint, and the turning
                        // test picks up the new angle on later ticks.
                        if (e.Cancel == false)
                        {
                            _targetAngle = Common.CalculateAngle(new Point(x, y), _path[0]);

                            if (IsStopped == true)
                            {
                                Start();
                            }
                        }
                        else
                        {
                            // A blocked cell stops the player; the next CalculateMove then sees
                            // IsStopped and drops the move target.
                            Stop();
                            if (e.MineInWay == true)
                            {
                                PickNewEnemy();
                            }
                        }
                    }
                }

                if (Direction.X != 0 || Direction.Y != 0)
                {
                    // Acceleration grows by 0.05 per moving tick up to 1, so from 0 it takes 20
                    // ticks to reach full speed.
                    Acceleration += 0.05; // build the acceleration on a move
                    if (Acceleration > 1)
                    {
                        Acceleration = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the current enemy and resets the shot count before the base class handles the
        /// pickup.
        /// </summary>
        public override bool PickUp(Powerup powerup)
        {
            SetEnemy(null);
            return base.PickUp(powerup);
        }

        /// <summary>
        /// Walks the candidates in list order and takes the first that passes its roll and can be
        /// seen. When a type-specific roll fails, the else-if chain falls through to the
        /// destructable roll, so a powerup or player can still be chosen that way. If nothing
        /// passes, the first candidate is taken regardless of visibility and a move starts; an
        /// empty list clears _hasTargetToMoveTo so that Update asks again.
        /// </summary>
        public override void SelectNextTarget(List<Destructable> targets)
        {
            var foundValidTarget = false;
            int extraChance = 0;

            Common.Debug("SelectNextTarget");

            if (IsShieldEnabled == true)
            {
                // A larger N makes the powerup and destructable rolls rarer while player rolls
                // stay the same: at normal, powerups become 1 in 14 instead of 1 in 2.
                extraChance = ChanceGetOtherPlayers * 2; // go crazy and get the other players!
            }

            foreach (var item in targets)
            {
                if (item is Powerup && Common.Random.Next(ChanceGrabPowerups + extraChance) == 0)
                {
                    // Hidden targets are skipped.
                    if (IsTargetHidden(item) == true)
                    {
                        // continue skips the item entirely, so a hidden powerup isn't tried as a
                        // destructable either.
                        continue;
                    }
                    Common.Debug("Going for a powerup");
                    SetEnemy(item);
                    _hasTargetToMoveTo = false; // dont run over the powerup until its in line of sight
                                                // want turning to start thats why
                    foundValidTarget = true;
                    break;
                }
                else if (item is Player && Common.Random.Next(ChanceGetOtherPlayers) == 0)
                {
                    if (IsTargetHidden(item) == true)
                    {
                        continue;
                    }
                    Common.Debug("Going for an enemy");
                    SetEnemy(item);
                    foundValidTarget = true;
                    break;
                }
                else if (Common.Random.Next(ChanceShootDestructibles + extraChance) == 0 && IsTargetHidden(item) == false)
                {
                    Common.Debug("Going for a destructable");
                    SetEnemy(item);
                    foundValidTarget = true;
                    break;
                }
            }

            if (foundValidTarget == false)
            {
                // well just run into the next destructable
                if (targets.Count > 0)
                {
                    // Fallback target; MoveToNewTarget marks a move as held, so Update stops
                    // raising SelectTarget.
                    SetEnemy(targets[0]);
                    MoveToNewTarget();
                    return;
                }
                _hasTargetToMoveTo = false;
            }
        }

        /// <summary>
        /// Asks the host about line of sight to target through the Cancel flag of the CanSeeTarget
        /// args.
        /// </summary>
        private bool IsTargetHidden(Destructable target)
        {
            GameVisualEventArgs e = new GameVisualEventArgs();
            e.Source = target;
            CanSeeTarget(this, e);

            return e.Cancel; // true if we cant see it
        }

        /// <summary>
        /// Step per axis is Direction times Speed times Acceleration times _speedMod: with Speed 2,
        /// Acceleration 1 and _speedMod 0.1, the player moves 0.2 pixels. The candidate goes to the
        /// move events either way, but is only taken when CheckPosition passes. On reaching a
        /// waypoint, CheckPosition snaps the candidate and returns false, so the player keeps its
        /// old position and rotation for that tick.
        /// </summary>
        protected override Point GetNextPosition(Point dir, double rotation, bool forcedCheck)
        {
            Point result = new Point(x, y);
            Point p = new Point(x + (Direction.X * (Speed.X * Acceleration) * _speedMod), y + (Direction.Y * (Speed.Y * Acceleration) * _speedMod));
            GameVisualEventArgs e = new GameVisualEventArgs();

            bool valid = CheckPosition(ref p, 1.0);
            e.NewPosition = p;
            RaiseMoveStart(e);
            RaiseCanCharacterMove(e);
            RaiseMoveEnd(e);
            if (valid == true)
            {
                result = new Point(p.X, p.Y);
                Rotation = rotation;
            }

            return result;
        }

        /// <summary>
        /// True when the low two bits of Index equal Common.UpdateNibble, so players whose Index
        /// differs in those bits pass on different values of Common.UpdateNibble.
        /// </summary>
        private bool TurnToUpdate()
        {
            return (Index & 3) == Common.UpdateNibble;
        }

        private void ChangeState(CpuState newState)
        {
            State = newState;
        }

        /// <summary>
        /// A blocked shot triggers an attempt to switch enemy, subject to PickNewEnemy's checks.
        /// </summary>
        protected override void CannotFireTargetBlocked()
        {
            Common.Debug("CannotFireTargetBlocked");
            PickNewEnemy();
        }

        /// <summary>
        /// Arrival test against the next waypoint with a 3-pixel tolerance on each axis: for
        /// waypoint (64, 32), a candidate at (62.5, 33) is inside, is snapped to (64, 32), and the
        /// waypoint is removed. Returns false on arrival, and true otherwise, including when the
        /// path is empty.
        /// </summary>
        protected override bool CheckPosition(ref Point newPosition, double scope)
        {
            bool result = true;

            if (_path.Count > 0)
            {
                if (newPosition.X >= _path[0].X - 3)
                {
                    if (newPosition.X <= _path[0].X + 3)
                    {
                        if (newPosition.Y >= _path[0].Y - 3)
                        {
                            if (newPosition.Y <= _path[0].Y + 3)
                            {
                                newPosition.X = _path[0].X;
                                newPosition.Y = _path[0].Y;
                                _path.RemoveAt(0);
                                if (_path.Count == 0)
                                {
                                    ChangeState(CpuState.Tracking);
                                }
                                result = false;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
