/*
 * Runs the nation simulation on the tile map: spawning nations, starting and ending wars, making
 * and breaking alliances, revolts, and applying army attacks to tile ownership. Once the game is
 * active, Update spawns the first nations one time and counts down a timer that picks a random
 * source nation for an alliance or a war. LateUpdate expires wars and may then roll revolts.
 * Armies report moves through the static Attack event, which DeployAttack handles by claiming
 * neutral tiles, stripping enemy tiles or taking capitals. The static activeNations list and the
 * pool of colour ids are shared state: a nation takes an id when spawned and gives it back when
 * destroyed. Player actions arrive through ActionService events that are subscribed in Start and
 * removed in OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Wars : MonoBehaviour
{

    [SerializeField] private GameObject armyPrefab;
    [SerializeField] private GameObject warPopup;
    [SerializeField] private Transform textPopupContainer;
    public Transform armyContainer;
    [SerializeField] private GameObject warSword;
    [SerializeField] private GameObject peacePopup;
    [SerializeField] private GameObject deathPopup;
    [SerializeField] private GameObject revoltPopup;
    [SerializeField] private GameObject alliancePopup;
    [SerializeField] private GameObject burn;
    [SerializeField] private GameObject smoke;


    /// <summary>
    /// Raised by Attack with the attacking tile, its coordinates and the target coordinates;
    /// DeployAttack is the subscriber added in Start.
    /// </summary>
    public static event Action<LandTile, int, int, int, int> attack;
    /// <summary>
    /// Living nations, rebuilt in Start. SpawnNation adds to it and DestroyNation removes from it,
    /// and EndWars treats a missing enemy as an ended war.
    /// </summary>
    public static List<Nation> activeNations;
    /// <summary>
    /// Unused colour ids, filled with 0 to 99 in Start. SpawnNation takes a random one and
    /// DestroyNation returns it, so at most 100 nations can be alive at once.
    /// </summary>
    List<int> availableIds;
    /// <summary>
    /// Seconds until StartWars next picks a source nation; the first pick comes 5 seconds into
    /// active play.
    /// </summary>
    float startWarTimer = 5f;
    /// <summary>
    /// Set by SpawnRandomNations so the initial random spawn happens only once.
    /// </summary>
    bool nationsSpawned;
    NameGenerator nameGenerator;
    GridPathfinding pathfinding;

    /// <summary>
    /// Static entry point for armies; the null-conditional call makes this a no-op while nothing is
    /// subscribed.
    /// </summary>
    public static void Attack(LandTile attacker, int x, int y, int tx, int ty)
    {
        attack?.Invoke(attacker, x, y, tx, ty);
    }

    void Start()
    {
        nameGenerator = GetComponent<NameGenerator>();
        activeNations = new List<Nation>();
        availableIds = new List<int>();
        // The pathfinder is built on Map.grid here, so the grid has to exist before this Start
        // runs.
        pathfinding = new GridPathfinding(Map.grid);
        for(int i = 0; i < 100; i++)
        {
            availableIds.Add(i);
        }
        Settings.dayZeroTime = Time.time;
        // Each subscription is undone in OnDisable; the events are static and would otherwise keep
        // calling this component after it is gone.
        attack += DeployAttack;
        ActionService.spawnManualNation += SpawnNation;
        ActionService.manualAttack += ManualAttack;
        ActionService.manualPeace += ManualPeace;
        ActionService.manualAlly += ManualAlly;
        ActionService.manualBreakAlly += ManualBreakAlly;
        ActionService.manualRevolt += ManualRevolt;
    }

    private void OnDisable()
    {
        attack -= DeployAttack;
        ActionService.spawnManualNation -= SpawnNation;
        ActionService.manualAttack -= ManualAttack;
        ActionService.manualPeace -= ManualPeace;
        ActionService.manualAlly -= ManualAlly;
        ActionService.manualBreakAlly -= ManualBreakAlly;
        ActionService.manualRevolt -= ManualRevolt;
    }

    void ManualAttack(Nation a, Nation b)
    {
        // Ignores a missing target and self-attack. The manual flag lets TryWar pin the war on b
        // instead of whatever nation the route meets first.
        if (b == null || b == a)
        {
            return;
        }
        TryWar(a, b, true);
    }

    void ManualPeace(Nation a, Nation b)
    {
        // Each side holds its own War entry against the other, so both lists are scanned and at
        // most one entry is removed from each. A side left without wars gets EnforceBorder, which
        // removes its armies, drops disconnected land and respawns armies on the border.
        for (int i = 0; i < a.wars.Count; i++)
        {
            if (a.wars[i].enemy == b)
            {
                a.wars.RemoveAt(i);
                SoundManager.Instance.PlayPeaceSound();
                Instantiate(peacePopup).transform.position = Map.grid.GetWorldPosition(a.capital,false);
                if (a.wars.Count == 0)
                {
                    EnforceBorder(a);
                }
                break;
            }
        }
        for (int j = 0; j < b.wars.Count; j++)
        {
            if (b.wars[j].enemy == a)
            {
                b.wars.RemoveAt(j);
                Instantiate(peacePopup).transform.position = Map.grid.GetWorldPosition(b.capital, false);
                if (b.wars.Count == 0)
                {
                    EnforceBorder(b);
                }
                break;
            }
        }
        // Signals the map to rebuild its mesh so the new borders show.
        Map.updateMesh = true;
    }

    void ManualAlly(Nation a, Nation b)
    {
        // Alliances are one-to-one links stored on both nations, so both must be free.
        if (a.alliance == null && b != null && b.alliance == null)
        {
            DoAlliance(a, b);
        }
    }

    void ManualBreakAlly(Nation a)
    {
        // The popup is made before the links are cleared because it reads a.alliance; both sides
        // are then unlinked.
        AllianceBrokenPopup(a, a.alliance);
        a.alliance.alliance = null;
        a.alliance = null;
    }

    void ManualRevolt(Nation n)
    {
        // TryRevolt can only split off cities, so a nation with none is left as it is.
        if (n.cities.Count == 0)
        {
            return;
        }
        // A forced revolt splits off the first city, then TryRevolt recurses with the normal
        // chance, so more cities may break away in the same call.
        TryRevolt(n, true);
        SoundManager.Instance.PlayPeaceSound();
        if (n.wars.Count == 0)
        {
            EnforceBorder(n);
        }
    }

    void Update()
    {
        // Expiry of wars runs in LateUpdate, after every Update of the frame, so wars started this
        // frame are already in the lists when EndWars scans them.
        if (Settings.gameState == Settings.GameState.Active)
        {
            if (!nationsSpawned)
            {
                SpawnRandomNations();
            }
            StartWars();
        }
    }

    void LateUpdate()
    {
        if (Settings.gameState == Settings.GameState.Active)
        {
            EndWars();
        }
    }

    /// <summary>
    /// The delay until the next pick is rerolled with a smaller maximum as the nation count grows:
    /// with 30 nations it is 0.1 to 3.5 seconds, with 80 it is 0.1 to 2 seconds. Nothing happens
    /// while fewer than two nations exist.
    /// </summary>
    void StartWars()
    {
        startWarTimer -= Time.deltaTime;
        if (startWarTimer < 0f && activeNations.Count > 1)
        {
            if (activeNations.Count < 25)
            {
                startWarTimer = UnityEngine.Random.Range(.1f, 4.5f);
            }
            else if (activeNations.Count < 50)
            {
                startWarTimer = UnityEngine.Random.Range(.1f, 3.5f);
            }
            else if (activeNations.Count < 75)
            {
                startWarTimer = UnityEngine.Random.Range(.1f, 2.75f);
            }
            else
            {
                startWarTimer = UnityEngine.Random.Range(.1f, 2f);
            }
            Nation source = activeNations[UnityEngine.Random.Range(0, activeNations.Count)];

            //Avoid too many wars world-wide when there are many nations
            if (source.wars.Count > 1 || 
                (activeNations.Count <= 20 && source.wars.Count > 0))
            {
                return;
            }
            // The target is chosen before the alliance roll. Surviving nations that revolted away
            // from the source are preferred over a random one.
            Nation curTarget = GetWarTarget(source);
            //Try alliance
            if(Settings.allowAlliances &&
                activeNations.Count > 2 &&
                source.alliance == null &&
                source.wars.Count == 0)
            {
                // A random value above .6 gives about a 40% chance for nations younger than 60 by
                // getAge and above .4 about a 60% chance for older ones. A formed alliance uses up
                // this pick; a failed attempt falls through to war.
                if ((source.getAge() < 60f && UnityEngine.Random.Range(0f, 1f) > .6f)
                    || (source.getAge() >= 60f && UnityEngine.Random.Range(0f, 1f) > .4f))
                {
                    if (TryAlliance(source))
                    {
                        return;
                    }
                }
            }
            TryWar(source, curTarget, false);
        }
    }

    /// <summary>
    /// Asks the pathfinder which nation lies first on the route from a's capital to b's capital,
    /// and that nation becomes the real target. The last FindNation argument is true only for
    /// automatic wars started by nations with area over 5000. allianceCall and allianceWarLength
    /// are set only when an ally is dragged into a war.
    /// </summary>
    void TryWar(Nation a, Nation b, bool manualTarget = false, bool allianceCall = false, float allianceWarLength = 0f)
    {
        Nation newTarget = pathfinding.FindNation(a.capital.x, a.capital.y, b.capital.x, b.capital.y, !manualTarget && a.area > 5000);
        if (newTarget == null)
        {
            return;
        }
        // An ally only joins when its route leads straight to the intended enemy; otherwise it
        // stays out.
        if (allianceCall && newTarget != b)
        {
            return;
        }

        //If target is manual, always change to if possible
        if (manualTarget && newTarget != b)
        {
            // For a player-chosen war, b is kept only when the reverse search from b's capital
            // finds a; otherwise no war starts.
            if (pathfinding.FindNation(b.capital.x, b.capital.y, a.capital.x, a.capital.y, false) != a)
            {
                return;
            }
            newTarget = b;
        }

        //If trying to attack your ally
        if(a.alliance == newTarget)
        {
            // Attacking an ally starts no war. The count rises on both nations, and once a's count
            // passes 3 while alliances are allowed, the alliance is dissolved and both counters go
            // back to zero.
            a.attacksAgainstAlly++;
            newTarget.attacksAgainstAlly++;
            //Avoid infinite ally alliance breaking
            if (Settings.allowAlliances && a.attacksAgainstAlly > 3)
            {
                a.alliance = null;
                newTarget.alliance = null;
                a.attacksAgainstAlly = 0;
                newTarget.attacksAgainstAlly = 0;
                AllianceBrokenPopup(a, newTarget);
            }
            return;
        }

        War war;
        // GetConflict keeps a pair of nations from holding two wars against each other at once.
        if (!GetConflict(a, newTarget, out war) && a.alliance != newTarget)
        {
            if (!allianceCall)
            {
                SoundManager.Instance.PlayWarSound();
            }
            GameObject sword = Instantiate(warSword);
            Vector3 posA = Map.grid.GetWorldPosition(a.capital, false);
            Vector3 posB = Map.grid.GetWorldPosition(newTarget.capital, false);
            sword.GetComponent<MapSword>().Init(posA, posB);

            //Increase revolt
            if (Settings.allowRevolts)
            {
                bool alreadyRevolted = a.revoltedNations.Contains(newTarget);
                // The attacker's revolt chance rises by 2 plus 3 per city, or by just 2 when the
                // target revolted from it, capped at 90: with 4 cities and 10%, it becomes 10 + 2
                // + 12 = 24. The defender gains 2 plus the attacker's city count, but only in the
                // war that started the chain.
                a.revoltPercent = Mathf.Min(a.revoltPercent + 2f + (alreadyRevolted ? 0 : a.cities.Count * 3), 90f);
                if (!allianceCall) 
                {
                    alreadyRevolted = newTarget.revoltedNations.Contains(a);
                    newTarget.revoltPercent = Mathf.Min(newTarget.revoltPercent + 2f + (alreadyRevolted ? 0 : a.cities.Count), 90f);
                }
            }
            // A war lasts 5 to 30 seconds. Allied wars reuse the length of the war that called
            // them, so the whole chain runs for the same time.
            float length = allianceCall ? allianceWarLength : UnityEngine.Random.Range(5f, 30f);
            a.totalWars++;
            newTarget.totalWars++;
            // Both nations get their own War entry. The third argument records whether that side's
            // enemy had revolted from it.
            a.wars.Add(new War(newTarget, length, a.revoltedNations.Contains(newTarget)));
            newTarget.wars.Add(new War(a, length, newTarget.revoltedNations.Contains(a)));
            Map.updateMesh = true;

            //Propagate war to allies
            if (!allianceCall)
            {
                // Spreads the war: a's ally against the target, a against the target's ally, and
                // ally against ally. Passing allianceCall as true stops these calls from spreading
                // further and skips the war sound and the defender's revolt increase.
                if (a.alliance != null)
                {
                    TryWar(a.alliance, newTarget,false,true,length);
                }
                if (newTarget.alliance != null)
                {
                    TryWar(a, newTarget.alliance, false, true, length);
                    if (a.alliance != null)
                    {
                        TryWar(a.alliance, newTarget.alliance, false, true, length);
                    }
                }
            }
        }
    }

    bool TryAlliance(Nation n)
    {
        // A copy of all nations is sorted by distance from n's capital. n itself sits at index 0
        // with distance 0, so drawing from 1 up to min(7, count) - 1 picks one of the up to six
        // nearest other nations: with 10 nations, index 1 to 6. StartWars only calls this with
        // more than two nations.
        List<Nation> closest = new List<Nation>(activeNations);
        closest.Sort((Nation a, Nation b) =>
        {
            float distA = Vector2.Distance(n.capital.position, a.capital.position);
            float distB = Vector2.Distance(n.capital.position, b.capital.position);
            if (distA > distB) return 1;
            else if (distA < distB) return -1;
            return 0;
        });
        Nation randomFromClosest = closest[UnityEngine.Random.Range(1, Mathf.Min(7, closest.Count))];
        // A partner that already has an ally, or that is linked to n by a revolt in either
        // direction, is refused.
        if (randomFromClosest.alliance == null && randomFromClosest.revoltedFrom != n && n.revoltedFrom != randomFromClosest)
        {
            DoAlliance(n, randomFromClosest);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Links both sides, then shows a text popup and an icon at each capital.
    /// </summary>
    void DoAlliance(Nation a, Nation b)
    {
        a.alliance = b;
        b.alliance = a;
        AlliancePopup(a, b);
        SoundManager.Instance.PlayPeaceSound();
        Instantiate(alliancePopup).transform.position = Map.grid.GetWorldPosition(a.capital, false);
        Instantiate(alliancePopup).transform.position = Map.grid.GetWorldPosition(b.capital, false);
        Map.updateMesh = true;
    }

    /// <summary>
    /// Checks only a's side of the link.
    /// </summary>
    public bool isThereAlliance(Nation a, Nation b)
    {
        if(a.alliance == b)
        {
            return true;
        }
        return false;
    }

    Nation GetWarTarget(Nation source)
    {
        // Only revolted nations that are not destroyed count as targets.
        List<Nation> revolts = new List<Nation>();
        for (int i = 0; i < source.revoltedNations.Count; i++)
        {
            if (source.revoltedNations[i].destroyed == false)
            {
                revolts.Add(source.revoltedNations[i]);
            }
        }

        if (revolts.Count > 0)
        {
            return revolts[UnityEngine.Random.Range(0, revolts.Count)];
        }
        return GetRandomEnemy(source);
    }

    /// <summary>
    /// Nations at peace lose revolt chance at 0.1 per second per core plus one, floored at 0: with
    /// 3 cores that is 0.4 per second. Nations at war drop each war that has run past its length or
    /// whose enemy is no longer active.
    /// </summary>
    void EndWars()
    {
        bool warsEnded = false;
        Nation curNation;
        int wars;
        for (int f = 0; f < activeNations.Count; f++)
        {
            curNation = activeNations[f];
            wars = curNation.wars.Count;
            if (wars == 0)
            {
                curNation.revoltPercent -= Time.deltaTime * .1f * (curNation.cores.Count + 1);
                if (curNation.revoltPercent < 0f)
                {
                    curNation.revoltPercent = 0f;
                }
            }
            else
            {
                // Both sides of a war are removed in the same frame once it runs out, because each
                // nation holds its own War entry. Count stays unchanged while RemoveAll runs, so the
                // wars left are counted down, and the peace popup shows only when the last one ends.
                int warsLeft = wars;
                curNation.wars.RemoveAll((War war) =>
                {
                    // An enemy removed from activeNations, e.g. by DestroyNation, ends the war at
                    // once.
                    if (Time.time - war.startTime > war.length || !activeNations.Contains(war.enemy))
                    {
                        if (--warsLeft == 0)
                        {
                            Instantiate(peacePopup).transform.position = Map.grid.GetWorldPosition(curNation.capital, false);
                        }
                        warsEnded = true;
                        return true;
                    }
                    return false;
                });
                // Any ended war gives the nation a revolt roll, and a nation left at full peace
                // has its borders enforced.
                if (wars > curNation.wars.Count)
                {
                    TryRevolt(curNation, false);
                    if (curNation.wars.Count == 0)
                    {
                        EnforceBorder(curNation);
                    }
                }
            }
        }
        // The peace sound plays once per frame however many wars ended.
        if (warsEnded)
        {
            SoundManager.Instance.PlayPeaceSound();
        }
    }

    /// <summary>
    /// Removes all of the nation's armies and collects its tiles with a full grid scan. With
    /// cleanBorder, a flood fill from the capital through the four neighbours of each tile keeps
    /// only the connected land. Unreached tiles are released, with area, cities and cores updated.
    /// Armies are then respawned on every kept tile that is not deep inside the nation.
    /// </summary>
    void EnforceBorder(Nation nation, bool cleanBorder = true)
    {
        //Destroy armies
        Army[] armies = FindObjectsOfType<Army>();
        foreach (Army a in armies)
        {
            if (a.myNation == nation)
            {
                Destroy(a.gameObject);
            }
        }

        List<LandTile> territory = new List<LandTile>();
        for (int x = 0; x < Map.grid.width; x++)
        {
            for (int y = 0; y < Map.grid.height; y++)
            {
                LandTile curTile = Map.grid.GetValue(x, y);
                if (curTile.nation == nation)
                {
                    territory.Add(curTile);
                }
            }
        }

        List<LandTile> validated = new List<LandTile>();
        if (cleanBorder)
        {
            List<LandTile> tilesToValidate = new List<LandTile>();
            tilesToValidate.Add(nation.capital);
            while (tilesToValidate.Count > 0)
            {
                LandTile tile = tilesToValidate[0];
                tilesToValidate.RemoveAt(0);
                // A tile is taken out of territory when it is validated, so it is never expanded
                // twice. Neighbours owned by others are not in territory, which stops the fill.
                if (territory.Contains(tile))
                {
                    territory.Remove(tile);
                    validated.Add(tile);
                    tilesToValidate.Add(Map.grid.GetValue(tile.x - 1, tile.y));
                    tilesToValidate.Add(Map.grid.GetValue(tile.x + 1, tile.y));
                    tilesToValidate.Add(Map.grid.GetValue(tile.x, tile.y - 1));
                    tilesToValidate.Add(Map.grid.GetValue(tile.x, tile.y + 1));
                }
            }
            foreach (LandTile badTile in territory)
            {
                badTile.nation = null;
                if (badTile.land)
                {
                    nation.area--;
                }
                if (badTile.isCity())
                {
                    nation.cities.Remove(badTile);
                }
                else if (badTile.isCore())
                {
                    nation.cores.Remove(badTile);
                }
            }
        }
        else
        {
            // Without cleaning, every owned tile is kept, even if it is cut off from the capital.
            validated = territory;
        }

        foreach (LandTile lt in validated)
        {
            // IsWithinOwnTerritory fails near a foreign or unowned tile and near any non-empty
            // tile, so armies go to borders, cities, cores and the capital.
            if(!IsWithinOwnTerritory(nation, lt.x, lt.y))
            {
                SpawnArmy(lt.x, lt.y, lt);
            }
        }
    }

    void TryRevolt(Nation nation, bool force = false)
    {
        // Random.Range with ints returns 1 to 99, so a revoltPercent of 30 passes on 1 to 29, a 29
        // in 99 chance. Each success turns the first city into the capital of a new nation, then
        // rolls again, until a roll fails or no cities remain.
        if (force || UnityEngine.Random.Range(1, 100) < nation.revoltPercent) //% chance to revolt
        {
            if (nation.cities.Count > 0)
            {
                LandTile city = nation.cities[0];
                nation.cities.Remove(city);
                // The city becomes Empty before SpawnNation, which marks it as the new capital.
                city.type = LandTile.Type.Empty;
                SpawnNation(city.x, city.y, nation);
                Instantiate(revoltPopup).transform.position = Map.grid.GetWorldPosition(city, false);
                TryRevolt(nation);
            }
        }
    }

    /// <summary>
    /// Returns the first War in a's list against b, with war set to null when there is none.
    /// </summary>
    bool GetConflict(Nation a, Nation b, out War war)
    {
        foreach (War w in a.wars)
        {
            if (w.enemy == b)
            {
                war = w;
                return true;
            }
        }
        war = null;
        return false;
    }

    /// <summary>
    /// True only when all nine tiles of the 3x3 block are of empty type and owned by asker. The
    /// centre counts too, so a city or capital tile always returns false.
    /// </summary>
    public static bool IsWithinOwnTerritory(Nation asker,int ox, int oy)
    {
        for (int x = ox - 1; x <= ox + 1; x++)
        {
            for (int y = oy - 1; y <= oy + 1; y++)
            {
                LandTile curTile = Map.grid.GetValue(x, y);
                if (!curTile.isEmpty() || curTile.nation != asker)
                {
                    return false;
                }
            }
        }
        return true;
    }

    void DeployAttack(LandTile attacker, int x, int y, int tx, int ty)
    {
        // Rejects, in order: targets off the grid, unwalkable tiles, tiles already owned by the
        // attacker, and attackers whose nation is no longer active.
        if (tx < 0 || tx >= Map.grid.width || ty < 0 || ty >= Map.grid.height)
        {
            return;
        }
        LandTile target = Map.grid.GetValue(tx, ty);
        if (!target.walkable)
        {
            return;
        }
        if(target.nation == attacker.nation)
        {
            return;
        }
        if (!activeNations.Contains(attacker.nation))
        {
            return;
        }
        if (target.nation == null)
        {
            // Each successful attack uses one of the tile's attacks; SpawnArmy gives the newly
            // taken tile a fresh 5.
            attacker.attacks--;
            if (target.land)
            {
                attacker.nation.area++;
            }
            if (target.isCity() || target.isCore())
            {
                // A recovered city or core becomes a core only for its rightful owner; anyone else
                // holds it as a city.
                if (target.rightfulOwner == attacker.nation)
                {
                    target.type = LandTile.Type.Core;
                    attacker.nation.cores.Add(target);
                }
                else
                {
                    target.type = LandTile.Type.City;
                    attacker.nation.cities.Add(target);
                }
            }
            target.nation = attacker.nation;
            SpawnArmy(tx, ty, target);
            Map.updateMesh = true;
        }
        else if (GetConflict(attacker.nation, target.nation,out War war))
        {
            attacker.attacks--;
            // Taking a capital either reabsorbs a revolt or burns a foreign capital, then moves or
            // ends the defending nation.
            if (target.isCapital())
            {
                attacker.nation.area++;
                Instantiate(peacePopup).transform.position = Map.grid.GetWorldPosition(attacker.nation.capital, false);
                //If attacked capital is actually a revolt, make it a core again and decrease revoltPercent
                if (attacker.nation.revoltedNations.Contains(target.nation))
                {
                    // A reabsorbed revolt capital becomes a core of the attacker again and lowers
                    // its revolt chance by 5, floored at 0.
                    target.type = LandTile.Type.Core;
                    attacker.nation.cores.Add(target);
                    target.rightfulOwner = attacker.nation;
                    attacker.nation.revoltPercent = Mathf.Max(attacker.nation.revoltPercent - 5f, 0f);
                } else //Normal nation
                {
                    // A foreign capital is burned down to an empty tile, and the attacker gets a
                    // city to build later in SpawnMajorCities.
                    target.rightfulOwner = null;
                    Instantiate(burn, Map.grid.GetWorldPosition(target,true), Quaternion.identity);
                    target.type = LandTile.Type.Empty;
                    attacker.nation.citiesToBuild++;
                }

                //If target has cores left, move the capital there
                if(target.nation.cores.Count > 0)
                {
                    // If the defender still has cores, the first one becomes its new capital and
                    // gets an army. Only the defender's side of this war is dropped here; the
                    // attacker's side goes below. Without cores, the defender is destroyed.
                    target.nation.area--;
                    target.nation.capital = target.nation.cores[0];
                    target.nation.cores[0].type = LandTile.Type.Capital;
                    target.nation.cores.RemoveAt(0);
                    SpawnArmy(target.nation.capital.x, target.nation.capital.y, target.nation.capital);
                    Instantiate(peacePopup).transform.position = Map.grid.GetWorldPosition(target.nation.capital, false);
                    SoundManager.Instance.PlayPeaceSound();
                    GetConflict(target.nation, attacker.nation, out War w);
                    target.nation.wars.Remove(w);
                    EnforceBorder(target.nation);
                }
                else
                {
                    DeathPopup(attacker.nation, target.nation);
                    Instantiate(deathPopup).transform.position = Map.grid.GetWorldPosition(target,false);
                    SoundManager.Instance.PlayDeathSound();
                    target.nation.destroyedBy = attacker.nation;
                    attacker.nation.destroyedKingdoms.Add(target.nation);
                    DestroyNation(target.nation);
                }

                // Ownership changes only after the defender's handling, which still reads the
                // defender through target.nation.
                target.nation = attacker.nation;
                attacker.nation.wars.Remove(war);
                SpawnArmy(tx, ty, target);
                if (attacker.nation.wars.Count == 0)
                {
                    EnforceBorder(attacker.nation, false);
                }
                if (attacker.nation.citiesToBuild > 0)
                {
                    SpawnMajorCities(attacker.nation);
                }
            }
            else
            {
                // A plain enemy tile is not taken but made neutral; a later attack on it claims it
                // as a neutral tile.
                if (target.land)
                {
                    target.nation.area--;
                }
                if (target.isCity())
                {
                    target.nation.cities.Remove(target);
                }
                else if (target.isCore())
                {
                    target.nation.cores.Remove(target);
                }
                target.nation = null;
            }
            Map.updateMesh = true;
        }
    }

    /// <summary>
    /// Marks the nation destroyed, records its end time, breaks its alliance on both sides, returns
    /// its colour id and removes it from activeNations. EndWars then drops every war against it. A
    /// full grid scan clears its tiles, with smoke on some of its land tiles other than the
    /// capital, at points where the looping smoke index comes back to 0.
    /// </summary>
    void DestroyNation(Nation faction)
    {
        faction.area = 0;
        faction.destroyed = true;
        faction.endYear = Time.time;
        if (faction.alliance != null)
        {
            faction.alliance.alliance = null;
            faction.alliance = null;
        }
        availableIds.Add(faction.colorId);
        activeNations.Remove(faction);

        int smokeIndex = 0;
        for (int x = 0; x < Map.grid.width; x++)
        {
            for (int y = 0; y < Map.grid.height; y++)
            {
                LandTile lt = Map.grid.GetValue(x, y);
                if (lt.nation == faction)
                {
                    lt.nation = null;
                    if (lt.land && !lt.isCapital())
                    {
                        smokeIndex = Utils.IncreaseIndexLoop(smokeIndex, 2, 0);
                        if (smokeIndex <= 0)
                        {
                            Instantiate(smoke, Map.grid.GetWorldPosition(x, y, false), Quaternion.identity);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first two owned land tiles are always candidates; later ones are candidates only when
    /// they are deep inside the nation. Each planned city picks a random candidate, and a pick on a
    /// non-empty tile is skipped, so fewer cities than planned can be built. The counter is cleared
    /// either way.
    /// </summary>
    void SpawnMajorCities(Nation nation)
    {
        int i = 0;
        List<LandTile> tiles = new List<LandTile>();
        for (int x = 0; x < Map.grid.width; x++)
        {
            for (int y = 0; y < Map.grid.height; y++)
            {
                LandTile lt = Map.grid.GetValue(x, y);
                if (lt.land && lt.nation == nation)
                {
                    if (i <= 1 || IsWithinOwnTerritory(nation, x, y))
                    {
                        tiles.Add(lt);
                        i++;
                    }
                }
            }
        }

        for (int j = 0; j < nation.citiesToBuild; j++)
        {
            LandTile target = tiles[UnityEngine.Random.Range(0, tiles.Count)];
            if (target.isEmpty())
            {
                target.type = LandTile.Type.City;
                nation.cities.Add(target);
                SpawnArmy(target.x, target.y, target);
            }
        }
        nation.citiesToBuild = 0;
    }

    Nation GetRandomEnemy(Nation excludedNation)
    {
        // When the random index hits the excluded nation, it is moved on by
        // Utils.IncreaseIndexLoop within the list's range.
        int i = UnityEngine.Random.Range(0, activeNations.Count);
        if (activeNations[i] == excludedNation)
        {
            i = Utils.IncreaseIndexLoop(i, activeNations.Count - 1, 0);
        }
        return activeNations[i];
    }

    void SpawnRandomNations()
    {
        nationsSpawned = true;
        List<LandTile> landTiles = Map.GetLandTiles();
        // Up to 300 tries on random land tiles, stopping once the configured nation count is
        // reached. Tries on a tile that is already a capital fail inside SpawnNation and use up a
        // try without adding a nation.
        for (int i = 0; i < 300; i++)
        {
            if (activeNations.Count >= Settings.numberOfNationsOnField || availableIds.Count < 0)
            {
                break;
            }
            LandTile target = landTiles[UnityEngine.Random.Range(0, landTiles.Count)];
            SpawnNation(target.x, target.y);
        }
        // Listeners are told the initial spawn has run.
        ActionService.RandomNationsSpawned();
    }

    /// <summary>
    /// Refuses water, existing capitals and an empty id pool. The new nation gets a random free id,
    /// a generated name, the tile as its capital with area 1, and its colour from the map at the
    /// capital.
    /// </summary>
    void SpawnNation(int x, int y, Nation revoltTarget = null)
    {
        LandTile target = Map.grid.GetValue(x, y);
        if (!target.land || target.isCapital() || availableIds.Count < 1)
        {
            return;
        }
        int newId = availableIds[UnityEngine.Random.Range(0, availableIds.Count)];
        availableIds.Remove(newId);
        Nation newNation = new Nation(target);
        newNation.colorId = newId;
        newNation.nameCode = nameGenerator.GetRandomNameCode();
        newNation.name = nameGenerator.ParseNameCode(newNation.nameCode);
        target.nation = newNation;
        target.type = LandTile.Type.Capital;
        newNation.area = 1;
        newNation.color = Map.GetColor(newNation.capital.x, newNation.capital.y);
        if(revoltTarget != null)
        {
            // The new capital's tile leaves the parent's area. The loop then finds the shortest
            // distance to any parent city, core or capital, in that order, with one extra pass for
            // the capital. With 2 cities and 1 core, indices 0 and 1 are cities, 2 is the core and
            // 3 is the capital. The capital's distance is halved, so it counts as closer.
            revoltTarget.area--;
            float closestDist = 9999f;
            for (int i = 0; i < revoltTarget.cities.Count + revoltTarget.cores.Count + 1; i++)
            {
                float dist;
                if (i < revoltTarget.cities.Count)
                {
                    dist = Vector3.Distance(Map.grid.GetWorldPosition(x, y, false), Map.grid.GetWorldPosition(revoltTarget.cities[i], false));
                }
                else if (i < revoltTarget.cores.Count + revoltTarget.cities.Count)
                {
                    dist = Vector3.Distance(Map.grid.GetWorldPosition(x, y, false), Map.grid.GetWorldPosition(revoltTarget.cores[i - revoltTarget.cities.Count], false));
                }
                else//Last loop is Capital
                {
                    dist = Vector3.Distance(Map.grid.GetWorldPosition(x, y, false), Map.grid.GetWorldPosition(revoltTarget.capital, false)) / 2f;//Harder to be close to capital
                }
                if (dist < closestDist)
                {
                    closestDist = dist;
                }
            }
            newNation.revoltedFrom = revoltTarget;
            revoltTarget.revoltedNations.Add(newNation);
            // The revolt takes parent land around its capital up to that distance.
            AutoExpandNation(newNation, revoltTarget, new Vector2(target.x, target.y), closestDist);
            // The parent's revolt chance drops by 15 / (cities + 1), capped at 3 and floored at 0:
            // 2 cities left gives 5, capped to 3, and 9 cities gives 1.5.
            revoltTarget.revoltPercent -= Mathf.Min(15f / (revoltTarget.cities.Count + 1), 3f);
            revoltTarget.revoltPercent = Mathf.Max(revoltTarget.revoltPercent,0f);
            RevoltPopup(revoltTarget, newNation);
            
        }
        activeNations.Add(newNation);
        Map.updateMesh = true;
        SpawnArmy(x, y, target);
    }

    /// <summary>
    /// The radius in tiles is length divided by cell size, rounded down. Columns with col &lt;
    /// tiles - row cover one quadrant, and the mirrors fill the other three, forming a diamond of
    /// offsets with |dx| + |dy| up to tiles - 1: with 3 tiles, row 0 covers col 0 to 2, row 1
    /// covers col 0 to 1, and row 2 covers col 0. The row and col checks stop tiles on the axes
    /// from being visited twice. Only the enemy's non-capital tiles change hands, and only land
    /// moves area. EnforceBorder then trims disconnected parts and places armies.
    /// </summary>
    void AutoExpandNation(Nation myNation, Nation enemy, Vector2 origin, float length)
    {
        int tiles = Mathf.FloorToInt(length / Map.grid.cellSize);
        for (int row = 0; row < tiles; row++)
        {
            for (int col = 0; col < tiles - row; col++)
            {
                LandTile curTile = Map.grid.GetValue((int)origin.x + row, (int)origin.y + col);
                if (curTile.nation == enemy && !curTile.isCapital())
                {
                    if (curTile.land) { enemy.area--; myNation.area++; }
                    curTile.nation = myNation;
                }
                if (row != 0)//works with mirror
                {
                    LandTile curTile2 = Map.grid.GetValue((int)origin.x - row, (int)origin.y + col);
                    if (curTile2.nation == enemy && !curTile2.isCapital())
                    {
                        if (curTile2.land) { enemy.area--; myNation.area++; }
                        curTile2.nation = myNation;
                    }
                }
                if (col != 0)//Mirror
                {
                    LandTile curTile3 = Map.grid.GetValue((int)origin.x + row, (int)origin.y - col);
                    if (curTile3.nation == enemy && !curTile3.isCapital())
                    {
                        if (curTile3.land) { enemy.area--; myNation.area++; }
                        curTile3.nation = myNation;
                    }
                    if(row != 0)//works with mirror
                    {
                        LandTile curTile4 = Map.grid.GetValue((int)origin.x - row, (int)origin.y - col);
                        if (curTile4.nation == enemy && !curTile4.isCapital())
                        {
                            if (curTile4.land) { enemy.area--; myNation.area++; }
                            curTile4.nation = myNation;
                        }
                    }
                }
            }
        }
        EnforceBorder(myNation);
    }

    void SpawnArmy(int x, int y, LandTile tile)
    {
        // Every new army gives its tile a fresh budget of 5 attacks, which DeployAttack spends.
        tile.attacks = 5;
        GameObject army = Instantiate(armyPrefab, armyContainer);
        army.transform.position = Map.grid.GetWorldPosition(x, y, true);
        army.GetComponent<Army>().Setup(x,y,tile);
    }

    /// <summary>
    /// Each popup notifies ActionService, then builds the shared text popup prefab in the container
    /// and sets its colour, two nations and three text pieces.
    /// </summary>
    void RevoltPopup(Nation target, Nation revolt)
    {
        ActionService.TextPopupCreated();
        GameObject popup = Instantiate(warPopup, textPopupContainer,false);
        TextPopup textPopup = popup.GetComponent<TextPopup>();
        textPopup.Init(Color.red, target, revolt, "Revolt in", "->", "was formed");
    }

    void DeathPopup(Nation killer, Nation killed)
    {
        ActionService.TextPopupCreated();
        GameObject popup = Instantiate(warPopup, textPopupContainer,false);
        TextPopup textPopup = popup.GetComponent<TextPopup>();
        // The destroyed nation is passed first and the destroyer second, matching the text order.
        textPopup.Init(Color.black, killed, killer, "", "was destroyed by", "");
    }

    void AlliancePopup(Nation a, Nation b)
    {
        ActionService.TextPopupCreated();
        GameObject popup = Instantiate(warPopup, textPopupContainer, false);
        TextPopup textPopup = popup.GetComponent<TextPopup>();
        textPopup.Init(new Color(.2f, .6f, 1f), a, b, "Alliance:", "and", "");
    }

    void AllianceBrokenPopup(Nation a, Nation b)
    {
        ActionService.TextPopupCreated();
        GameObject popup = Instantiate(warPopup, textPopupContainer, false);
        TextPopup textPopup = popup.GetComponent<TextPopup>();
        textPopup.Init(Color.gray, a, b, "Alliance broken:", "and", "");
    }
}
