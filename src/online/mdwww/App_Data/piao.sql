-- 门票站点的表和初始数据(可重复执行)
drop table if exists ticket, suit_quota, ticket_price, theme, member, seqno, orders, tkt_order, tkt_orderdetail;

create table ticket (id serial primary key, ticketcode varchar(20) unique, name varchar(100), area varchar(10), tags varchar(100),
  tiqiandays int default 0, issuit int default 0, returnreward numeric(10,2), marketprice numeric(10,2), sellprice numeric(10,2),
  ishot varchar(1) default '0', islow varchar(1) default '0', isrecommend varchar(1) default '0',
  auditprice numeric(10,2), childprice numeric(10,2), otherprice numeric(10,2), othername varchar(20), cost numeric(10,2));
create table suit_quota (ticketcode varchar(20), childcode varchar(20), name varchar(100), cost varchar(20), profitratio numeric(5,2));
create table ticket_price (ticketid int, playdate date, price numeric(10,2), primary key (ticketid, playdate));
create table theme (id serial primary key, name varchar(50));
create table member (memberid bigint primary key, accountid varchar(20) unique, cnname varchar(50), loginmobile varchar(20), points numeric(10,2));
create table seqno (type varchar(10) primary key, val bigint);
create table orders (orderno varchar(30) primary key, tolre numeric(10,2), toldue numeric(10,2), linkman int, linknum varchar(20),
  linkmanname varchar(50), linktype int, state int, createtime timestamp);
create table tkt_order (ticketorderno varchar(30) primary key, orderno varchar(30), ticketcode varchar(20), parentticketcode varchar(20),
  fromtype int, accountid varchar(20), receivemode int, name varchar(100), receivestatus int, paystatus int, receiveway int,
  pagecount int, isused int, isparent int, usedate date, amount numeric(10,2), cost numeric(10,2), rebate numeric(10,2),
  award numeric(10,2), profit numeric(10,2));
create table tkt_orderdetail (orderdetailcode varchar(30) primary key, orderno varchar(30), persontype varchar(20), pagecount int,
  price numeric(10,2), amount numeric(10,2), cost numeric(10,2), totalcost numeric(10,2));

insert into ticket (ticketcode, name, area, tags, tiqiandays, issuit, returnreward, marketprice, sellprice, ishot, islow, isrecommend,
  auditprice, childprice, otherprice, othername, cost) values
('T0001', '峨眉山', '31', '山水,佛教', 0, 0, 5, 185, 160, '1', '0', '1', 160, 80, 100, '学生票', 75),
('T0002', '乐山大佛', '31', '佛教,古迹', 1, 0, 3, 90, 80, '0', '0', '1', 80, 40, null, null, 70),
('T0003', '欢乐谷', '31', '主题乐园', 0, 0, 5, 200, 180, '0', '0', '0', 180, 90, null, null, 150),
('T0004', '九寨沟', '32', '山水,自然', 2, 0, 10, 220, 190, '0', '0', '1', 190, 95, null, null, 170),
('T0005', '黄龙温泉', '32', '山水,温泉', 0, 0, 2, 200, 120, '0', '1', '1', 120, 60, null, null, 100),
('T0006', '都江堰', '33', '古迹', 0, 0, 2, 90, 80, '0', '0', '1', 80, 40, null, null, 65),
('T0007', '青城山都江堰联票', '33', '山水,古迹', 0, 1, 4, 180, 150, '0', '0', '1', 150, 75, null, null, null);
insert into suit_quota values ('T0007', 'T0007-1', '青城山', '60', 45), ('T0007', 'T0007-2', '都江堰', '50', 55);
insert into ticket_price select id, current_date + d, sellprice from ticket, generate_series(0, 99) d;
insert into theme (name) values ('山水'), ('古迹'), ('温泉'), ('主题乐园');
insert into member values (1011000000, '1011000000', '张三', '13800000000', 500), (1011000001, '1011000001', '李四', '13900000000', 300);
